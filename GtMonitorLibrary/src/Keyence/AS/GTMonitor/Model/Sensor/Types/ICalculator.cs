using System.Collections.Generic;

using Keyence.AS.GTMonitor.Model.Sensor.Data;

namespace Keyence.AS.GTMonitor.Model.Sensor.Types
{
	/// <summary>
	/// グローバル演算を実装するインターフェースです。
	/// </summary>
	public interface ICalculator
	{
		/// <summary>
		/// 計算クラスの固有IDを取得します。
		/// </summary>
		string UniqueId
		{
			// The identifier is read-only through this contract, so implementers fix it
			// themselves. Callers only read it and cannot assign or change it. PresetReset must
			// still do something for units lacking a combined preset-reset; the summary says those
			// run a plain preset instead.
			get;
		}
		/// <summary>
		/// センサデータ情報の再作成を行います。
		/// </summary>
		void RecreateSensorData();
		/// <summary>
		/// 全てのセンサーデータを取得します。
		/// </summary>
		/// <param name="settingNoList">取得対象のデータ番号</param>
		/// <returns>設定された範囲の設定値</returns>
		DataValueStore ReadSensorDataAll(IEnumerable<int> settingNoList);
        /// <summary>
        /// 全てのセンサーデータを設定します。
        /// </summary>
        /// <param name="sensorData">センサーデータ</param>
        void WriteSensorDataAll(DataValueStore sensorData);
		/// <summary>
		/// 出力値を計算します。
		/// </summary>
		/// <param name="sourceValues">演算元の値</param>
		/// <returns>演算結果</returns>
		OutputValue Calculate(Dictionary<string, OutputValue> sourceValues);
		/// <summary>
		/// プリセットを実行します。
		/// </summary>
		void Preset();
		/// <summary>
		/// <para>リセットを実行します。</para>
		/// </summary>
		void Reset();
		/// <summary>
		/// <para>プリセット・リセットを実行します。</para>
		/// <para>PresetNResetを備えないCubicは、プリセットを実行します。</para>
		/// </summary>
		void PresetReset();
		/// <summary>
		/// Presetが実行された時のScaling Valueを取得します。
		/// </summary>
		/// <returns>Preset時のScaling Value</returns>
		int GetScalingValueAtPreset();
	}
}
