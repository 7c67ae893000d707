using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    /// <summary>
    /// 測定値の格納機能を持つクラス
    /// </summary>
    [CollectionDataContract(Name = "SensorData", ItemName = "Entry", KeyName = "DataNo", ValueName = "Value", Namespace = "")]
    public class DataValueStore : Dictionary<int, string>
    {
        /// <summary>
        /// 新しいインスタンスを初期化する
        /// </summary>
        public DataValueStore()
        {
        }

        /// <summary>
        /// 新しいインスタンスを初期化する
        /// </summary>
        public DataValueStore(Dictionary<int, string> src)
            : base(src)
        {
        }
    }
}
