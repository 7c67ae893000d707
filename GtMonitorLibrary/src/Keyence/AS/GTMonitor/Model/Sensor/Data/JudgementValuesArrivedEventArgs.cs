/*
 * Event arguments that hand a JudgementValues object to event handlers; the value is set once in
 * the constructor and its private setter keeps it read-only outside the class.
 */
using System;

namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
	/// <summary>
	/// 通信複写要求の結果通知引数データクラス
	/// </summary>
	public class JudgementValuesArrivedEventArgs: EventArgs
	{
		#region プロパティ
		/// <summary>
		/// プロパティ：「通信複写」判定データ
		/// </summary>
		public JudgementValues JudgementValues { get; private set; }
		#endregion

		#region コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public JudgementValuesArrivedEventArgs( JudgementValues judgementValues )
		{
			// The reference is stored as passed, without a null check.
			this.JudgementValues = judgementValues;
		}
		#endregion

	}
}
