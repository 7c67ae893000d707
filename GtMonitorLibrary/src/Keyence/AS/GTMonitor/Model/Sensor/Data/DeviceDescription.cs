/*
 * Carries what an amplifier reports about itself: its type, version, serial number, a read-only
 * flag and one description per attached head. The constructor copies the given sensor sequence
 * into an array once. OfflineDescription supplies a ready-made placeholder for when no device is
 * available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    /// <summary>
    /// デバイスの装置情報
    /// </summary>
    public class DeviceDescription
    {
        /// <summary>
        /// オフラインの情報
        /// </summary>
        public static DeviceDescription OfflineDescription
        {
            get
            {
                // A new object is built on every read, so changing IsReadOnly on one copy leaves
                // the others alone. Each copy is read-only and holds exactly one head, whose
                // status is Offline.
                return new DeviceDescription("GT2-UB1",
                    string.Empty,
                    string.Empty,
                    true,
                    new[] { new SensorDescription(string.Empty, string.Empty, string.Empty, ErrorStatus.Offline) });
            }
        }

        /// <summary>
        /// バージョン
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// アンプの型
        /// </summary>
        public string AmpType { get; private set; }

        /// <summary>
        /// シリアルNoの型
        /// </summary>
        public string SerialNo { get; private set; }

        /// <summary>
        /// 読み取り専用かどうか
        /// </summary>
        /// <remarks>
        /// <para>Trueの場合は値変更ができない</para>
        /// </remarks>
        public Boolean IsReadOnly { get; set; }

        /// <summary>
        /// ヘッド（センサ）情報
        /// </summary>
        public SensorDescription[] SensorDescriptions { get; private set; }
        /// <summary>
        /// 新しいインスタンスを生成する
        /// </summary>
        /// <param name="ampType">アンプ種類</param>
        /// <param name="version">バージョン</param>
        /// <param name="serialNo">シリアルNo</param>
        /// <param name="sensorDescriptionList">センサリスト</param>
        /// <param name="isReadOnly">読み取り専用か</param>
        public DeviceDescription(string ampType,
                                 string version,
                                 string serialNo,
                                 bool isReadOnly,
                                 IEnumerable<SensorDescription> sensorDescriptionList)
        {
            AmpType = ampType;
            Version = version;
            SerialNo = serialNo;
            // IsReadOnly is the only property with a public setter, so it alone may change after
            // construction.
            IsReadOnly = isReadOnly;
            // ToArray runs any deferred query here, once, so later changes to the source are not
            // seen. A null sequence throws.
            SensorDescriptions = sensorDescriptionList.ToArray();
        }
    }
}
