namespace Keyence.AS.GTMonitor.Model.Sensor.Types
{
    /// <summary>
    /// 通信設定を実装するインターフェースです。
    /// </summary>
    public interface ICommunicationSetting
    {
        /// <summary>
        /// 通信種別を取得します。
        /// </summary>
        CommunicationType Type
        {
            // Read-only, so the communication kind cannot change through this contract.
            get;
        }
        /// <summary>
        /// ID
        /// </summary>
        string Id
        {
            // The identifier is read-only here; implementers supply it.
            get;
        }
    }
}
