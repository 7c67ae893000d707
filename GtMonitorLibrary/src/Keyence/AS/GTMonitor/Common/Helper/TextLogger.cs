/*
 * Queues log entries in memory and writes them to a series of timestamp-prefixed files from a
 * long-running background task, rotating by size. Logging calls only append a LogInfo to the ring
 * buffer under the write lock. The loop started by Start repeatedly drains that buffer through
 * WriteLog, which filters by level, encodes to UTF-8, writes asynchronously and moves to a new
 * file once about 2 MiB has been counted. Start must run before entries reach disk, and Stop or
 * Dispose writes what is still queued before closing the stream. Once five files are tracked, the
 * oldest is deleted whenever a new one is added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Keyence.AS.GTMonitor.Common.Extensions;

namespace Keyence.AS.GTMonitor.Common.Helper
{
    /// <summary>
    /// 指定したファイルパスにログを出力するLoggerクラスです。
    /// </summary>
    public class TextLogger : ILogger, IDisposable
    {
        /// <summary>
        /// 2 MiB is 2,097,152 bytes, and WriteLog stops taking entries once the current file's byte
        /// count reaches this value.
        /// </summary>
        private const int FILE_SIZE_THRESHOLD = 1024 * 1024 * 2;
        private const int ROTATE_FILE_NUMS = 5;

        private const string LOGFILENAMEFORMAT = "yyyyMMddHHmmss";

        /// <summary>
        /// Tracked log file paths, newest at First and oldest at Last, sized for ROTATE_FILE_NUMS
        /// entries.
        /// </summary>
        private readonly FixedRingBufferCollection<string> _logFileCollection;
        /// <summary>
        /// Pending entries are appended by Log and removed from the front by WriteLog, and both
        /// sides touch the queue only under _lockSlim's write lock.
        /// </summary>
        private readonly FixedRingBufferCollection<LogInfo> _logCollection;
        /// <summary>
        /// Guards _runningTask for IsRunning, Start and Stop.
        /// </summary>
        private readonly object _lockObj = new object();
        private readonly ReaderWriterLockSlim _lockSlim;
        private CancellationTokenSource _tokenSource;
        private Task _runningTask;
        private string _ext;
        private string _directory;
        private string _filename;
        private FileStream _outputStream;
        private LogLevelType _level;
        /// <summary>
        /// Bytes in the current file: its length when opened plus the UTF-8 bytes taken for writing
        /// since, compared against FILE_SIZE_THRESHOLD.
        /// </summary>
        private long _currentFileWriteByteLength;
        private bool _isDisposed;
        private FileStream OutputStream
        {
            get
            {
                return _outputStream;
            }
        }

        /// <summary>
        /// ログ出力中かどうか
        /// </summary>
        public bool IsRunning
        {
            get
            {
                lock (_lockObj)
                {
                    // True only between Start and the end of the loop task; a faulted or cancelled
                    // task also counts as completed.
                    return _runningTask != null && !_runningTask.IsCompleted;
                }
            }
        }

        /// <summary>
        /// TextLoggerのコンストラクタです。
        /// </summary>
        public TextLogger()
        {
            _lockSlim = new ReaderWriterLockSlim();
            _logCollection = new FixedRingBufferCollection<LogInfo>(65536);
            _logFileCollection = new FixedRingBufferCollection<string>(ROTATE_FILE_NUMS);
        }

        /// <summary>
        /// ログの非同期出力を開始します。
        /// </summary>
        /// <param name="outputPath">ログ出力先のファイルパス</param>
        /// <param name="level">ログレベル</param>
        public void Start(string outputPath, LogLevelType level = LogLevelType.Debug)
        {
            // Because the level is set before Stop, entries still queued from a previous run are
            // filtered with the new level.
            _level = level;

            // When the old loop is running, Stop writes its pending entries and closes the old
            // stream; otherwise RefreshNewStream closes that stream below.
            if (_outputStream != null)
            {
                Stop();
            }

            // ここまでObservableEventLoggerからしか通らないので排他制御してない
            // ここでオープンするパスが最新のファイル
            RefreshNewStream(InitLogFileCollection(outputPath));

            // A fresh token source is made for each Start, and Stop disposes it.
            _tokenSource = new CancellationTokenSource();
            var token = _tokenSource.Token;

            lock (_lockObj)
            {
                // 非同期でログ出力タスクを開始
                _runningTask = TaskEx.Run(() =>
                {
                    // Each pass writes the queued entries, flushes the stream to disk and then
                    // waits on the delayed chain, so passes never overlap and repeat until
                    // cancellation is seen.
                    while (!token.IsCancellationRequested)
                    {
                        // ExecutienContextが消されるのを防ぐため、taskから参照し続ける
                        WriteLog().ContinueWithSync(task => { _outputStream.Flush(true); }).Delay(TimeSpan.FromSeconds(1)).Wait();
                    }
                }, token, TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// ログ出力の非同期処理
        /// </summary>
        /// <returns></returns>
        private Task WriteLog()
        {
            // Bytes for the whole batch are gathered under the lock and written in one call after
            // the lock is released, so Log callers are blocked only while entries are encoded.
            var firstBytes = new List<byte>();
            _lockSlim.WriteLockSection(() =>
            {
                // 出力するログがあったら取り出す
                _logCollection.Foreach(logInfo =>
                {
                    // 指定されたサイズを越えていたら出力できないし、インスタンス化もできないのでその場ではRemoveFirstのみ
                    if (_currentFileWriteByteLength < FILE_SIZE_THRESHOLD)
                    {
                        // Entries below the current level are still removed from the queue, so
                        // they are dropped rather than kept for later.
                        if (logInfo.Level >= _level)
                        {
                            var bytes = Encoding.UTF8.GetBytes(FormatText(logInfo));
                            firstBytes.AddRange(bytes);
                            // The counter is checked before each entry, so the last entry taken
                            // can pass the threshold: at 2,097,000 bytes a 500-byte line is still
                            // taken, giving 2,097,500, and every later entry stays queued.
                            _currentFileWriteByteLength += bytes.Length; // UTF に文字エンコードしている前提
                        }
                        _logCollection.RemoveFirst(); // ここで除外→指定量越えてもログが消えるのを防ぐ
                    }
                });
            });

            // Reaching the threshold means entries may remain, so after this batch is written the
            // file is rotated and WriteLog recurses on the new file until a batch ends below the
            // threshold.
            if (_currentFileWriteByteLength >= FILE_SIZE_THRESHOLD)
            {
                return Task.Factory.FromAsync(OutputStream.BeginWrite, OutputStream.EndWrite, firstBytes.ToArray(), 0, firstBytes.Count, null)
                    .ContinueWithSync(task =>
                    {
                        // FILE_SIZE_THRESHOLDで区切って1000ms以内にログがあったら出力するため、指定量に達したらファイルを作ってからWriteLog
                        LogRotate();
                        return WriteLog();
                    }).Unwrap();
            }

            // Below the threshold the queue was fully drained; an empty batch still issues a
            // zero-length write.
            return Task.Factory.FromAsync(OutputStream.BeginWrite, OutputStream.EndWrite, firstBytes.ToArray(), 0, firstBytes.Count, null);
        }

        /// <summary>
        /// ログの出力形式
        /// </summary>
        /// <param name="logInfo">ログ文字列</param>
        /// <returns></returns>
        private string FormatText(LogInfo logInfo)
        {
            // Milliseconds are zero-padded to three digits, so 7 ms prints as ".007", and each
            // line has the form time.mmm,[Level],text followed by CRLF.
            return $"{logInfo.DateTime.ToLocalTime()}.{logInfo.DateTime.ToLocalTime().Millisecond:000},[{logInfo.Level}],{logInfo.Text}\r\n";
        }

        /// <summary>
        /// ログ出力を停止します。
        /// </summary>
        public void Stop()
        {
            if (!IsRunning) return;

            lock (_lockObj)
            {
                try
                {
                    // すでにログ出力を停止しているなら、処理を抜ける
                    if (_runningTask == null || _runningTask.IsCompleted) return;

                    // そうでないなら、出力を停止する
                    _tokenSource.Cancel(false);
                    // Waits for the loop's current pass to finish after cancellation; the finally
                    // block below also runs after the early return above.
                    _runningTask.Wait();
                }
                finally
                {
                    // 溜まっているログをファイルに出力
                    if (_outputStream != null)
                    {
                        // Drains what the loop left in the queue before the stream is closed, and
                        // the recursive WriteLog keeps rotating files until the queue is empty.
                        WriteLog().Wait();
                        _outputStream.Flush(true);
                        _outputStream.Dispose();
                        _outputStream = null;
                    }

                    // タスクを終了
                    if (_runningTask != null)
                    {
                        _runningTask.Dispose();
                        _runningTask = null;
                    }

                    // トークンを削除（終了しないのは削除しない）
                    if (_tokenSource != null)
                    {
                        _tokenSource.Dispose();
                        _tokenSource = null;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the files in the directory of outputPath whose path contains fourteen digits, an
        /// underscore and the given name with its extension. It feeds them oldest first into
        /// TruncateLogFiles, so the newest ends up at First and is returned to be appended to.
        /// </summary>
        private string InitLogFileCollection(string outputPath)
        {
            // そのディレクトリパスにある、ログ出力対象ファイルのみの指定分だけ
            _logFileCollection.Clear();
            _directory = Path.GetDirectoryName(Path.GetFullPath(outputPath));
            _filename = Path.GetFileNameWithoutExtension(outputPath);
            _ext = Path.GetExtension(outputPath);

            var r = new Regex(@"\d{14}_" + Regex.Escape(_filename + _ext));
            Directory.GetFiles(_directory)
                .Where(c => r.IsMatch(c)) // ログ出力対象のファイルだけ
                .OrderBy(c => c) // ここで上位からリングバッファに突っ込む→ファイル名はYYYYMMDDHHMMで前置して取得しているから昇順で取得しておけばいい
                .Foreach(TruncateLogFiles);

            // 起動初回はファイル中身が空なら新規ログファイルを作成する
            if (_logFileCollection.Count == 0)
            {
                // With no matching file, a new path of the form yyyyMMddHHmmss_name.ext is created
                // from the current time.
                _logFileCollection.InsertFirst(CreateLogPath());
            }
            return _logFileCollection.First();
        }

        /// <summary>
        /// 新しいファイルに入力を切り替える
        /// </summary>
        private void LogRotate()
        {
            // The new name comes from the current time, taken once it differs from the current
            // file's (a second rotation within one second waits for the next second). If five
            // files are already tracked, the oldest is deleted before switching.
            string filePath;
            while ((filePath = CreateLogPath()) == _logFileCollection.First())
            {
                Thread.Sleep(100);
            }
            TruncateLogFiles(filePath);
            RefreshNewStream(filePath);
            // The count restarts for the new file, so the next WriteLog takes entries again.
            _currentFileWriteByteLength = 0; // リセット
        }

        /// <summary>
        /// FileStreamを新規ファイルのパスで作り直す
        /// </summary>
        /// <param name="filePath"></param>
        private void RefreshNewStream(string filePath)
        {
            // The old stream is flushed to disk and closed before the new file is opened.
            if (_outputStream != null)
            {
                _outputStream.Flush(true);
                _outputStream.Close();
                _outputStream.Dispose();
            }
            // Append continues an existing file, FileShare.Read lets other readers open it
            // meanwhile, and asynchronous I/O serves the BeginWrite/EndWrite calls made in
            // WriteLog.
            _outputStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.Read, 1024 * 1024, FileOptions.Asynchronous);
            // Starting from the file's length makes the threshold cover content already present:
            // reopening a 1.5 MiB file leaves about 0.5 MiB before rotation.
            _currentFileWriteByteLength = _outputStream.Length;
        }

        /// <summary>
        /// ファイル名format: yyyyMMddHHmmss_test.txt
        /// </summary>
        /// <returns></returns>
        private string CreateLogPath() => Path.Combine(_directory, DateTime.Now.ToString(LOGFILENAMEFORMAT) + "_" + _filename + _ext);

        /// <summary>
        /// 古いファイルは捨てる
        /// </summary>
        /// <param name="filePath"></param>
        private void TruncateLogFiles(string filePath)
        {
            // もし現在の指定数に達している場合は、もっとも古いファイルを破棄する
            if (ROTATE_FILE_NUMS <= _logFileCollection.Count)
            {
                // The path at Last is the oldest one tracked, since every path is inserted at
                // First.
                try
                {
                    // Exception処理でNullLoggerに切り替わるためのもの
                    File.Delete(_logFileCollection.Last());
                }
                catch
                {
                    // A failed delete swaps the global logger for a NullLogger, and the new path
                    // is still registered below.
                    LoggerManager.Instance.SetLogger(new NullLogger());
                }
            }
            
            _logFileCollection.InsertFirst(filePath);
        }

        /// <summary>
        /// ログレベルをセットします。
        /// </summary>
        /// <param name="level"></param>
        public void SetOutputLogLevel(LogLevelType level)
        {
            // Filtering happens in WriteLog, so the new level also applies to entries already
            // queued.
            _level = level;
        }

        [DynamicSecurityMethod]
        public void LogDebug(object value)
        {
            Log(LogLevelType.Debug, value);
        }

        [DynamicSecurityMethod]
        public void LogDebug(string format, params object[] args)
        {
            Log(LogLevelType.Debug, format, args);
        }

        [DynamicSecurityMethod]
        public void LogInfo(object value)
        {
            Log(LogLevelType.Info, value);
        }

        [DynamicSecurityMethod]
        public void LogInfo(string format, params object[] args)
        {
            Log(LogLevelType.Info, format, args);
        }

        [DynamicSecurityMethod]
        public void LogWarning(object value)
        {
            Log(LogLevelType.Warning, value);
        }

        [DynamicSecurityMethod]
        public void LogWarning(string format, params object[] args)
        {
            Log(LogLevelType.Warning, format, args);
        }

        [DynamicSecurityMethod]
        public void LogError(object value)
        {
            Log(LogLevelType.Error, value);
        }

        [DynamicSecurityMethod]
        public void LogError(string format, params object[] args)
        {
            Log(LogLevelType.Error, format, args);
        }

        [DynamicSecurityMethod]
        public void LogFatal(object value)
        {
            Log(LogLevelType.Fatal, value);
        }

        [DynamicSecurityMethod]
        public void LogFatal(string format, params object[] args)
        {
            Log(LogLevelType.Fatal, format, args);
        }

        [DynamicSecurityMethod]
        public void Log(LogLevelType level, object value)
        {
            // ToString runs on the caller's thread, so a null value throws NullReferenceException
            // here rather than in the writer task.
            Log(new LogInfo(level, value.ToString()));
        }

        [DynamicSecurityMethod]
        public void Log(LogLevelType level, string format, params object[] args)
        {
            // Formatting also runs on the caller's thread, and a bad format string throws
            // FormatException here.
            Log(new LogInfo(level, string.Format(format, args)));
        }

        private void Log(LogInfo logInfo)
        {
            // Only enqueues; nothing reaches the file until the background loop or Stop runs
            // WriteLog.
            _lockSlim.WriteLockSection(() => { _logCollection.InsertLast(logInfo); });
        }

        /// <summary>
        /// リソースの解放
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Repeat calls return at once, so the stop and the lock disposal happen only once.
            if (_isDisposed) return;
            _isDisposed = true;

            if (disposing)
            {
                // Stop closes the stream only when the loop task is running; a stream left open
                // because no task was running is written, flushed and disposed in the block below.
                Stop();
                if (OutputStream != null)
                {
                    WriteLog().ContinueWithSync(task =>
                    {
                        OutputStream.Flush();
                        OutputStream.Dispose();
                    }).Wait();
                }
                _lockSlim.Dispose();
            }
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~TextLogger()
        {
            // The finalizer path only marks the instance disposed and touches no managed objects.
            Dispose(false);
        }
    }
}
