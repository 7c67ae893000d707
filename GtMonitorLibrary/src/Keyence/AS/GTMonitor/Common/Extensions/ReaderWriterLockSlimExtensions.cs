/*
 * Wraps an action or function in a ReaderWriterLockSlim section of the chosen mode. Each method
 * enters the lock before the delegate and exits it in a finally block, so the lock is released
 * even when the delegate throws. The Func overloads return the delegate's result, and the lock is
 * exited before the caller receives it.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Keyence.AS.GTMonitor.Common.Extensions
{
    public static class ReaderWriterLockSlimExtensions
    {
        [DebuggerStepThrough]
        public static void ReadLockSection(this ReaderWriterLockSlim lockSlim, Action action)
        {
            lockSlim.EnterReadLock();
            try
            {
                // An exception from the delegate reaches the caller only after the read lock has
                // been exited.
                action();
            }
            finally
            {
                lockSlim.ExitReadLock();
            }
        }

        [DebuggerStepThrough]
        public static void UpgradeableReadLockSection(this ReaderWriterLockSlim lockSlim, Action action)
        {
            // Only one thread at a time can hold upgradeable mode, though plain readers may run
            // alongside it, and the delegate may enter the write lock inside this section.
            lockSlim.EnterUpgradeableReadLock();
            try
            {
                action();
            }
            finally
            {
                lockSlim.ExitUpgradeableReadLock();
            }
        }

        [DebuggerStepThrough]
        public static T ReadLockSection<T>(this ReaderWriterLockSlim lockSlim, Func<T> func)
        {
            lockSlim.EnterReadLock();
            try
            {
                return func();
            }
            finally
            {
                lockSlim.ExitReadLock();
            }
        }

        [DebuggerStepThrough]
        public static T UpgradeableReadLockSection<T>(this ReaderWriterLockSlim lockSlim, Func<T> func)
        {
            lockSlim.EnterUpgradeableReadLock();
            try
            {
                return func();
            }
            finally
            {
                lockSlim.ExitUpgradeableReadLock();
            }
        }

        [DebuggerStepThrough]
        public static void WriteLockSection(this ReaderWriterLockSlim lockSlim, Action action)
        {
            // Under a NoRecursion policy, calling this on a thread that already holds the lock
            // throws LockRecursionException, and the same holds for the other sections.
            lockSlim.EnterWriteLock();
            try
            {
                action();
            }
            finally
            {
                lockSlim.ExitWriteLock();
            }
        }

        [DebuggerStepThrough]
        public static T WriteLockSection<T>(this ReaderWriterLockSlim lockSlim, Func<T> func)
        {
            lockSlim.EnterWriteLock();
            try
            {
                return func();
            }
            finally
            {
                lockSlim.ExitWriteLock();
            }
        }

    }
}
