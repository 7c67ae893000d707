/*
 * Turns a device response to a single-parameter read into a data number and a value text, and
 * throws for any response whose command is not SR.
 */
using System;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    /// <summary>
    /// SRのデータ
    /// </summary>
    /// <remarks>
    /// <para>CommandResponseではSRに限定できないため本クラスの用意</para>
    /// </remarks>
    public class SingleReadData
    {
        /// <summary>
        /// 指定番号
        /// </summary>
        public Int32 SensorNo { get; private set; }

        /// <summary>
        /// データ番号001～063
        /// </summary>
        public Int32 DataNo { get; private set; }

        /// <summary>
        /// 読み取ったパラメータ
        /// </summary>
        public String ValueText { get; private set; }

        /// <summary>
        /// 新しいインスタンスを生成する
        /// </summary>
        /// <param name="response">変換対象のレスポンス</param>
        public SingleReadData(DeviceResponse response)
        {
            SensorNo = response.SensorNo;
            if (response.Command != "SR")
            {
                throw new InvalidOperationException("SRのレスポンスではありません");
            }

            int no;
            // The first three characters are the data number and the value starts at the fifth.
            // For example, "302,+000000000" gives 302 and "+000000000". When the first three
            // characters are not a number, DataNo stays 0 and ValueText stays null.
            if (!int.TryParse(response.Value.Substring(0, 3),out no)) return;
            DataNo = no;
            ValueText = response.Value.Substring(4);
        }
    }
}
