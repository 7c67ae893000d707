using System;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    /// <summary>
    /// 定数クラスです。
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Logic ID Prefix
        /// </summary>
        public const string LOGIC_ID_PREFIX = "Logic";

        /// <summary>
        /// 全判定時のロジックID
        /// </summary>
        public const string LOGIC_ID_ALL_OK = "LogicAllOk";

        /// <summary>
        /// 単位系種別 mm
        /// </summary>
        public const int UNIT_TYPE_MM = 0;

        /// <summary>
        /// 単位系種別 inch
        /// </summary>
        public const int UNIT_TYPE_INCH = 1;

        /// <summary>
        /// 値異常文字列
        /// </summary>
        public const string INVALID_ERROR_DATA = @"+EEE.EEEE";

        /// <summary>
        /// 値不明文字列
        /// </summary>
        public const string INVALID_UNKNOWN_DATA = @"-999.9998";

        /// <summary>
        /// USBの最大接続数.
        /// </summary>
        public const int USB_SERVER_COUNT = 32;

        /// <summary>
        /// RS232-Cの最大接続数.
        /// </summary>
        public const int RS232_C_SERVER_COUNT = 8;

        /// <summary>
        /// Ethernetの最大接続数.
        /// </summary>
        public const int ETHERNET_SERVER_COUNT = 8;

        /// <summary>
        /// IOの最大接続数.
        /// </summary>
        public const int IO_SERVER_COUNT = 1;

        /// <summary>
        /// USBのCOM/Portの開始番号.
        /// </summary>
        public const int USB_COM_START_NUM = 0;

        /// <summary>
        /// RS232-CのCOMの開始番号.
        /// </summary>
        public const int RS232_C_COM_START_NUM = 32;

        /// <summary>
        /// EthernetのPortの開始番号.
        /// </summary>
        public const int ETHERNET_COM_START_NUM = 40;

        /// <summary>
        /// IOのPortの開始番号.
        /// </summary>
        public const int IO_COM_START_NUM = 48;

        /// <summary>
        /// USBのPortの開始番号.
        /// </summary>
        public const int USB_PORT_START_NUM = 30030;

        /// <summary>
        /// Rs232Cの開始番号.
        /// </summary>
        public const int RS232_C_PORT_START_NUM = 30062;

        /// <summary>
        /// Ethernetの開始番号.
        /// </summary>
        public const int ETHERNET_PORT_START_NUM = 30070;

        /// <summary>
        /// IOデバイスのPortの開始番号.
        /// </summary>
        public const int IO_PORT_START_NUM = 30078;

    }
    /// <summary>
    /// OutputValue Status Definition
    /// NOTE変更した場合SensorDataTransceiverに出力値ステータスを返却する定義を実装する必要があります。
    /// </summary>
    [Flags]
    internal enum OutputValueStatus:ushort
    {
        /// <summary>
        /// 正常値
        /// </summary>
        OK = 0x0001,
        /// <summary>
        /// 範囲外値
        /// </summary>
        RangeOver = 0x0002,
        /// <summary>
        /// 範囲外値
        /// </summary>
        RangeUnder = 0x0004,
        /// <summary>
        /// 値異常
        /// </summary>
        Invalid = 0x0008,
        /// <summary>
        /// エラー
        /// </summary>
        Error = ValueStatusMask,
        /// <summary>
        /// 値ステータスマスク値
        /// </summary>
        ValueStatusMask = 0x000F,
        /// <summary>
        /// 判定値OK
        /// </summary>
        JudgementOK = 0x0010,
        /// <summary>
        /// Online
        /// </summary>
        Online = 0x0020,
        /// <summary>
        /// HIGH
        /// </summary>
        HIGH = 0x0100,
        /// <summary>
        /// LOW
        /// </summary>
        LOW = 0x0200,
        /// <summary>
        /// GO
        /// </summary>
        GO = 0x0400,
        /// <summary>
        /// HH
        /// </summary>
        HH = 0x0800,
        /// <summary>
        /// LL
        /// </summary>
        LL = 0x1000,
        /// <summary>
        /// 全コントロールアウトマスク値
        /// </summary>
        ControlOutputMask = 0xFF00
    }
}
