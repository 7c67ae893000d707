/*
 * Provides task building blocks for .NET 4.0 code: completed tasks from a function, pool-started
 * work, retry loops, timer-based delays, WhenAll, timeouts, and continuations that run on the
 * completing thread. Most helpers are built on TaskCompletionSource or ContinueWith, and several
 * rely on each other. Timeout and the Delay extension rest on the timer-based Delay, and both
 * WhenAll forms fall back to FromResult for empty input. The non-generic CriticalSection wraps the
 * generic one, which holds one semaphore count from before its function runs until the function's
 * task has completed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Keyence.AS.GTMonitor.Common.Helper;

namespace Keyence.AS.GTMonitor.Common.Extensions
{
    /// <summary>
    /// Task helpers on the .NET 4.0 API (no async/await, Task.Run, Task.Delay or WhenAll there),
    /// and the Task and SemaphoreSlim extension methods the model uses.
    /// </summary>
    public static class TaskEx
    {
        /// <summary>
        /// Runs the function synchronously and returns its result, or its exception, as a
        /// completed task.
        /// </summary>
        public static Task<T> FromResult<T>(Func<T> func)
        {
            // func runs on the caller's thread before this returns; an exception from it becomes
            // the task's fault instead of propagating to the caller.
            var source = new TaskCompletionSource<T>();
            try
            {
                source.SetResult(func());
            }
            catch (Exception exception)
            {
                source.SetException(exception);
            }
            return source.Task;
        }

        public static Task<T> Run<T>(Func<T> func)
        {
            // With no scheduler argument, StartNew uses TaskScheduler.Current, so when called from
            // a task on another scheduler the work runs there, unlike the overloads below.
            return Task.Factory.StartNew(func);
        }

        public static Task<T> Run<T>(Func<T> func, CancellationToken token, TaskCreationOptions options)
        {
            // TaskScheduler.Default is passed so the work goes to the thread pool whatever
            // scheduler the caller is on; a token cancelled before start gives a cancelled task
            // without calling func.
            return Task.Factory.StartNew(func, token, options, TaskScheduler.Default);
        }

        public static Task Run(Action action, CancellationToken token, TaskCreationOptions options)
        {
            return Task.Factory.StartNew(action, token, options, TaskScheduler.Default);
        }

        /// <summary>
        /// Calls the function until it does not throw, sleeping the interval between tries. Once
        /// the timeout has passed, the last exception faults the task.
        /// </summary>
        public static Task<T> RunWithRetry<T>(Func<T> func, TimeSpan timeout, TimeSpan interval)
        {
            return Run(() =>
            {
                // The clock starts once, so timeout bounds the whole retry period, not each try;
                // the loop holds a pool thread throughout because it sleeps between tries.
                var watch = Stopwatch.StartNew();
                while (true)
                {
                    try
                    {
                        return func();
                    }
                    catch (Exception)
                    {
                        // Example: a 1 s timeout and a 100 ms interval give roughly ten tries; the
                        // first failure seen once 1 s has elapsed is rethrown and faults the task.
                        if (watch.Elapsed >= timeout) throw;
                    }
                    Thread.Sleep(interval);
                }
            });
        }

        public static Task<T> RunWithRetry<T>(Func<T> func, TimeSpan timeout)
        {
            // 100 ms between tries by default.
            return RunWithRetry(func, timeout, TimeSpan.FromMilliseconds(100));
        }

        public static Task Delay(TimeSpan delay)
        {
            var source = new TaskCompletionSource<bool>();
            // Declared before assignment so the callback can dispose the very timer it belongs to.
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                source.TrySetResult(true);
            }, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            // A period of -1 ms makes the timer fire once.
            timer.Change(delay, TimeSpan.FromMilliseconds(-1));
            return source.Task;
        }

        /// <summary>Waits for the task, then for the delay.</summary>
        public static Task Delay(this Task task, TimeSpan delay)
        {
            // The delay starts when task ends in any state, and task's outcome is not carried
            // over; Unwrap makes the result finish when the inner delay does.
            return task.ContinueWith(_ => Delay(delay)).Unwrap();
        }

        public static Task<T[]> WhenAll<T>(params Task<T>[] tasks)
        {
            // The cast selects the IEnumerable extension below instead of calling this overload
            // again.
            return ((IEnumerable<Task<T>>)tasks).WhenAll();
        }

        /// <summary>All results in order; faults when any task faults.</summary>
        public static Task<T[]> WhenAll<T>(this IEnumerable<Task<T>> tasks)
        {
            var array = tasks.ToArray();
            // ContinueWhenAll rejects an empty array, so the empty case returns an already
            // completed empty array.
            if (array.Length == 0) return FromResult(() => new T[0]);
            // Reading Result of a faulted or cancelled task throws inside the continuation, which
            // faults the combined task; results keep the input order.
            return Task.Factory.ContinueWhenAll(array, all => all.Select(c => c.Result).ToArray(), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public static Task WhenAll(this IEnumerable<Task> tasks)
        {
            var array = tasks.ToArray();
            // ContinueWhenAll rejects an empty array, so an already completed task is returned
            // instead.
            if (array.Length == 0) return FromResult(() => true);
            // WaitAll over finished tasks returns at once or throws an AggregateException holding
            // every fault, which becomes the fault of the returned task.
            return Task.Factory.ContinueWhenAll(array, all => Task.WaitAll(all), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        /// <summary>Faults with TimeoutException when the task has not completed in time.</summary>
        public static Task<T> Timeout<T>(this Task<T> task, TimeSpan timeout)
        {
            var source = new TaskCompletionSource<T>();
            // Whichever of the timer or the task settles source first wins and the other TrySet
            // call is ignored; the task itself keeps running after a timeout.
            Delay(timeout).ContinueWith(_ => source.TrySetException(new TimeoutException()));
            task.ContinueWith(c =>
            {
                // All inner exceptions are forwarded, so the fault is not nested in a second
                // AggregateException.
                if (c.IsFaulted) source.TrySetException(c.Exception.InnerExceptions);
                else if (c.IsCanceled) source.TrySetCanceled();
                else source.TrySetResult(c.Result);
            }, TaskContinuationOptions.ExecuteSynchronously);
            return source.Task;
        }

        /// <summary>On a fault, logs it with the label and gives the fallback's value instead.</summary>
        public static Task<T> HandleExeption<T>(this Task<T> task, Func<T> fallback, string label, LogLevelType level)
        {
            return task.ContinueWithSync(c =>
            {
                // A cancelled task has a null Exception, so it reaches c.Result, which throws and
                // faults the returned task.
                if (c.Exception == null) return c.Result;
                // Flatten unwraps nested AggregateExceptions; only the first inner exception is
                // logged.
                LoggerManager.Logger.Log(level, "[{0}] {1}", label, c.Exception.Flatten().InnerException);
                return fallback();
            });
        }

        #region ContinueWithSync: continuations run on the completing thread; the continuation always runs and gets the antecedent

        public static Task<TResult> ContinueWithSync<T, TResult>(this Task<T> task, Func<Task<T>, TResult> func)
        {
            // No scheduler is passed, so a continuation that cannot run inline uses
            // TaskScheduler.Current.
            return task.ContinueWith(func, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>A continuation that returns a task completes when that task does.</summary>
        public static Task<TResult> ContinueWithSync<T, TResult>(this Task<T> task, Func<Task<T>, Task<TResult>> func)
        {
            // If func returns null, Unwrap gives a cancelled task.
            return task.ContinueWith(func, TaskContinuationOptions.ExecuteSynchronously).Unwrap();
        }

        public static Task<TResult> ContinueWithSync<T, TResult>(this Task<T> task, Func<Task<T>, TResult> func, CancellationToken token)
        {
            // A token cancelled before the antecedent ends cancels the continuation without
            // calling func, so the result is cancelled even when task succeeded.
            return task.ContinueWith(func, token, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        public static Task<TResult> ContinueWithSync<T, TResult>(this Task<T> task, Func<Task<T>, Task<TResult>> func, CancellationToken token)
        {
            return task.ContinueWith(func, token, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default).Unwrap();
        }

        public static Task ContinueWithSync<T>(this Task<T> task, Action<Task<T>> action)
        {
            return task.ContinueWith(action, TaskContinuationOptions.ExecuteSynchronously);
        }

        public static Task<TResult> ContinueWithSync<TResult>(this Task task, Func<Task, TResult> func)
        {
            return task.ContinueWith(func, TaskContinuationOptions.ExecuteSynchronously);
        }

        public static Task<TResult> ContinueWithSync<TResult>(this Task task, Func<Task, Task<TResult>> func)
        {
            return task.ContinueWith(func, TaskContinuationOptions.ExecuteSynchronously).Unwrap();
        }

        public static Task ContinueWithSync(this Task task, Action<Task> action)
        {
            return task.ContinueWith(action, TaskContinuationOptions.ExecuteSynchronously);
        }

        #endregion

        /// <summary>
        /// One section at a time: waits for the semaphore, runs the function and releases the
        /// semaphore when the task it returned completes. The returned task completes after the
        /// release.
        /// </summary>
        public static Task<T> CriticalSection<T>(this SemaphoreSlim semaphore, Func<Task<T>> func)
        {
            // Blocks the calling thread until a count is free; func is only called while holding
            // it.
            semaphore.Wait();
            Task<T> task;
            try
            {
                task = func();
            }
            catch (Exception)
            {
                // A synchronous throw leaves no task to continue from, so the count is returned
                // here before rethrowing.
                semaphore.Release();
                throw;
            }
            // The continuation returns the antecedent itself, and Unwrap makes the result mirror
            // its value, fault or cancellation only after Release has run.
            return task.ContinueWith(c =>
            {
                semaphore.Release();
                return c;
            }, TaskContinuationOptions.ExecuteSynchronously).Unwrap();
        }

        public static Task CriticalSection(this SemaphoreSlim semaphore, Func<Task> func)
        {
            // Adapts a plain Task to Task<bool>: c.Wait rethrows a fault or cancellation as
            // AggregateException, so the bool task faults instead of succeeding.
            return semaphore.CriticalSection(() => func().ContinueWithSync(c =>
            {
                c.Wait();
                return true;
            }));
        }
    }
}
