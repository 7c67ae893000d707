namespace Keyence.AS.GTMonitor.Common.Helper
{
    using System;

    /// <summary>
    /// Members carry default values 0 to 4, so Debug is 0 and Info|Warning equals Error. They do
    /// not behave as independent bits.
    /// </summary>
    [Flags]
    public enum LogLevelType
    {
        Debug,
        Info,
        Warning,
        Error,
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
}
