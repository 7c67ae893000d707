using System.Collections.Generic;

using Keyence.AS.GTMonitor.Model.Common;
using Keyence.AS.GTMonitor.Model.Data;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using MeasurementLib;

namespace Keyence.AS.GTMonitor.Model.Sensor.Types
{
    /// <summary>
    /// センサーライブラリを実装するクラスです。
    /// </summary>
    public interface ISensorLibrary
    {
        #region properties
        /// <summary>
        /// SensorValueCoordiantorを取得します。
        /// </summary>
        SensorValueCoordinator SensorValueCoordinator
        {
            // Exposed read-only, so callers share the coordinator instance the library holds
            // instead of replacing it. Every sensor-numbered method below takes sensorNo
            // explicitly, so one library instance can serve several sensors. Unlike the calculator
            // contract, WriteSensorDataAll here returns a DataValueStore rather than void, and
            // Preset reports through its bool whether a preset actually ran.
            get;
        }

        /// <summary>
        /// ValueCoordinatorを取得します。
        /// </summary>
        ValueCoordinator ValueCoordinator
        {
            // Read-only in the same way as the sensor coordinator above. GetMeasurementModule is
            // only meaningful when UseMeasurementLibrary returns true.
            get;
        }
        #endregion

        /// <summary>
        /// 初期化処理を行います。
        /// </summary>
        /// <param name="description">デバイス情報</param>
        void Initialize(DeviceDescription description);

        /// <summary>
        /// Sensor側から送信が必要なデータかどうを取得します。
        /// </summary>
        /// <param name="dataNo">dataNo</param>
        /// <returns>送信が必要な場合はTrue</returns>
        bool IsNeedSensorSend(int dataNo);

        /// <summary>
        /// 全てのセンサーデータを取得します。
        /// </summary>
        /// <param name="settingNoList">取得対象のデータ番号</param>
        /// <param name="sensorNo">sensorNo</param>
        /// <returns>設定された範囲の設定値</returns>
        DataValueStore ReadSensorDataAll(IEnumerable<int> settingNoList, int sensorNo);

        /// <summary>
        /// センサーデータ情報（全体）の指定
        /// </summary>
        /// <param name="sensorData">センサーデータ</param>
        /// <param name="sensorNo">sensorNo</param>
        DataValueStore WriteSensorDataAll(DataValueStore sensorData, int sensorNo);

        /// <summary>
        /// HI/LOを計算し、閾値を取得します。
        /// </summary>
        /// <param name="sensorNo">sensorNo</param>
        /// <returns>閾値セット</returns>
        DataValueStore CalcThresholdValues(int sensorNo);

        /// <summary>
        /// MeasurementLib.dllを使用するかどうか取得します。
        /// </summary>
        /// <returns>True:使用する</returns>
        bool UseMeasurementLibrary();

        /// <summary>
        /// 演算モジュールを取得します。
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>MeasurementModule</returns>
        MeasurementModule GetMeasurementModule(int index);

        /// <summary>
        /// プリセットを実行します。
        /// </summary>
        /// <param name="sensorNo">sensorNo</param>
        /// <returns>true:プリセット実行</returns>
        bool Preset(int sensorNo);

        /// <summary>
        /// リセットを実行します。
        /// </summary>
        /// <param name="sensorNo">sensorNo</param>
        void Reset(int sensorNo);

        /// <summary>
        /// プリセット・リセットを実行します。
        /// </summary>
        /// <param name="sensorNo">プリセット対象のセンサ番号</param>
        void PresetReset(int sensorNo);
    }
}
