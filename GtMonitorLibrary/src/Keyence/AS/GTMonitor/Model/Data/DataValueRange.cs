/*
 * Holds decimal Low and High bounds, serialized as a Range element with no namespace. The empty
 * constructor leaves both bounds at zero, and the other stores both as given.
 */
using System;
using System.Runtime.Serialization;

namespace Keyence.AS.GTMonitor.Model.Data
{
    [Serializable]
    [DataContract(Namespace = "", Name = "Range")]
    public class DataValueRange
    {
        /// <summary>
        /// 最小値
        /// </summary>
        [DataMember]
        public decimal Low { get; set; }

        /// <summary>
        /// 最大値
        /// </summary>
        [DataMember]
        public decimal High { get; set; }

        public DataValueRange()
        {

        }

        public DataValueRange(decimal low, decimal high)
        {
            Low = low;
            High = high;
        }
    }
}
