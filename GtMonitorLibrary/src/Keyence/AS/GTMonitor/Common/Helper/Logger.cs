using System;

namespace Keyence.AS.GTMonitor.Common.Helper
{
    /// <summary>
    /// ログの出力レベルを定義した列挙型です。
    /// </summary>
    public enum LogLevelType
    {
        /// <summary>
        /// デバッグ用
        /// </summary>
        Debug,
        /// <summary>
        /// 情報
        /// </summary>
        Info,
        /// <summary>
        /// 警告
        /// </summary>
        Warning,
        /// <summary>
        /// エラー
        /// </summary>
        Error,
        /// <summary>
        /// 致命的なエラー
        /// </summary>
        Fatal,
    }

    /// <summary>
    /// Disposable logger whose output is filtered by the level set through SetOutputLogLevel.
    /// </summary>
    public interface ILogger : IDisposable
    {
        // 概要:
        //     指定したレベルについて、出力を許可します。
        //
        // パラメータ:
        //   level:
        //     設定する出力レベル。
        void SetOutputLogLevel(LogLevelType level);
        
        //
        // 概要:
        //     指定文字列の内容を出力します。
        //
        // パラメータ:
        //   format:
        //     書式設定された文字列
        //   args:
        //     書式設定する 1 つ以上のオブジェクトが格納された配列。
        void LogDebug(object value);
        void LogDebug(string format, params object[] args);

        void LogInfo(object value);
        void LogInfo(string format, params object[] args);

        void LogWarning(object value);
        void LogWarning(string format, params object[] args);

        void LogError(object value);
        void LogError(string format, params object[] args);

        void LogFatal(object value);
        void LogFatal(string format, params object[] args);

        void Log(LogLevelType level, object value);
        void Log(LogLevelType level, string format, params object[] args);
    }

    /// <summary>
    /// ログに関する情報を格納するクラスです。
    /// </summary>
    public class LogInfo
    {
        /// <summary>
        /// 取得または設定することができるログの日時です。
        /// </summary>
        public DateTime DateTime { get; private set; }
        /// <summary>
        /// 取得または設定することができるログ出力設定です。
        /// </summary>
        public LogLevelType Level { get; private set; }
        /// <summary>
        /// 取得または設定することができるログの文字列です。
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// LogInfoクラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="level">ログの出力設定［LogLevelType］</param>
        /// <param name="text">ログの文字列［string］</param>
        public LogInfo(LogLevelType level, string text)
        {
            // Stamped in UTC when created. FormatText converts the stamp to local time only for
            // display.
            DateTime = DateTime.UtcNow;
            Level = level;
            Text = text;
        }
    }

    /// <summary>
    /// 空のロガーを実装するクラスです。
    /// </summary>
    internal class NullLogger : ILogger, IDisposable
    {
        /// <summary>
        /// Defaults to Debug, the lowest level, so every entry passes the filter until this is
        /// raised.
        /// </summary>
        private LogLevelType _level;

        /// <summary>
        /// 取得または設定することができるログの出力設定です。
        /// </summary>
        /// <param name="level">ログの出力設定［LogLevelType］</param>
        public void SetOutputLogLevel(LogLevelType level) { _level = level; }

        /// <summary>
        /// デバッグ用のオブジェクトをログに出力します。
        /// </summary>
        /// <param name="value">オブジェクト</param>
        [DynamicSecurityMethod]
        public void LogDebug(object value) { Log(LogLevelType.Debug, value); }
        /// <summary>
        /// デバッグ用の文字列をログに出力します。
        /// </summary>
        /// <param name="format">文字列フォーマット［string］</param>
        /// <param name="args">フォーマットに含めるパラメータ［object］</param>
        [DynamicSecurityMethod]
        public void LogDebug(string format, params object[] args) { Log(LogLevelType.Debug, format, args); }

        /// <summary>
        /// 情報のオブジェクトをログに出力します。
        /// </summary>
        /// <param name="value">オブジェクト</param>
        [DynamicSecurityMethod]
        public void LogInfo(object value) { Log(LogLevelType.Info, value); }
        /// <summary>
        /// 情報の文字列をログに出力します。
        /// </summary>
        /// <param name="format">文字列フォーマット［string］</param>
        /// <param name="args">フォーマットに含めるパラメータ［object］</param>
        [DynamicSecurityMethod]
        public void LogInfo(string format, params object[] args) { Log(LogLevelType.Info, format, args); }

        /// <summary>
        /// 警告のオブジェクトをログに出力します。
        /// </summary>
        /// <param name="value">オブジェクト</param>
        [DynamicSecurityMethod]
        public void LogWarning(object value) { Log(LogLevelType.Warning, value); }
        /// <summary>
        /// 警告の文字列をログに出力します。
        /// </summary>
        /// <param name="format">文字列フォーマット［string］</param>
        /// <param name="args">フォーマットに含めるパラメータ［object］</param>
        [DynamicSecurityMethod]
        public void LogWarning(string format, params object[] args) { Log(LogLevelType.Warning, format, args); }

        /// <summary>
        /// エラーのオブジェクトをログに出力します。
        /// </summary>
        /// <param name="value">オブジェクト</param>
        [DynamicSecurityMethod]
        public void LogError(object value) { Log(LogLevelType.Error, value); }
        /// <summary>
        /// エラーの文字列をログに出力します。
        /// </summary>
        /// <param name="format">文字列フォーマット［string］</param>
        /// <param name="args">フォーマットに含めるパラメータ［object］</param>
        [DynamicSecurityMethod]
        public void LogError(string format, params object[] args) { Log(LogLevelType.Error, format, args); }

        /// <summary>
        /// 致命的なエラーのオブジェクトをログに出力します。
        /// </summary>
        /// <param name="value">オブジェクト</param>
        [DynamicSecurityMethod]
        public void LogFatal(object value) { Log(LogLevelType.Fatal, value); }
        /// <summary>
        /// 致命的なエラーの文字列をログに出力します。
        /// </summary>
        /// <param name="format">文字列フォーマット［string］</param>
        /// <param name="args">フォーマットに含めるパラメータ［object］</param>
        [DynamicSecurityMethod]
        public void LogFatal(string format, params object[] args) { Log(LogLevelType.Fatal, format, args); }

        /// <summary>
        /// 指定のレベルのオブジェクトをログに出力します。
        /// </summary>
        /// <param name="level">ログの出力設定［LogLevelType］</param>
        /// <param name="value">オブジェクト</param>
        [DynamicSecurityMethod]
        public void Log(LogLevelType level, object value) { Log(new LogInfo(level, value.ToString())); }
        /// <summary>
        /// 指定のレベルの文字列をログに出力します。
        /// </summary>
        /// <param name="level">ログの出力設定［LogLevelType］</param>
        /// <param name="format">文字列フォーマット［string］</param>
        /// <param name="args">フォーマットに含めるパラメータ［object］</param>
        [DynamicSecurityMethod]
        public void Log(LogLevelType level, string format, params object[] args) { Log(new LogInfo(level, string.Format(format, args))); }

        /// <summary>
        /// Levels compare by declaration order, from Debug up to Fatal. An entry passes when it is
        /// at or above _level, yet nothing is written either way. The public overloads build the
        /// text first, so a null value or a bad format string still throws.
        /// </summary>
        private void Log(LogInfo logInfo)
        {
            if (_level <= logInfo.Level)
            {
                // ログを出力しない
            }
        }

        private string FormatText(LogInfo logInfo)
        {
            // Layout: local time, a dot, milliseconds as three digits, the level in brackets, the
            // text, then CRLF. For example, millisecond 7 appears as ".007". The time part uses
            // the current culture's default format.
            return string.Format("{0}.{1:000},[{2}],{3}\r\n",
                                 logInfo.DateTime.ToLocalTime(),
                                 logInfo.DateTime.ToLocalTime().Millisecond,
                                 logInfo.Level,
                                 logInfo.Text);
        }

        /// <summary>
        /// リリースします。
        /// </summary>
        public void Dispose()
        {
        }
    }
}
