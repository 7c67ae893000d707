using System;

namespace GtMonitorLibrary
{
    /// <summary>
    /// USB data-logger unit that gives access to raw values, sampling periods, run-time measurement
    /// and dynamic read buffering. Disposing the instance releases it. Dynamic reads are set up
    /// with SetDynamicReadParameter: in one-shot mode reading stops once the buffer fills,
    /// otherwise it continues until ResetDynamicReads is called. Values are then fetched with
    /// GetDynamicReads over a start index and count, or summarized with the peak and bottom
    /// queries.
    /// </summary>
    public interface IDLUnit : IDisposable
	{
		#region 基本制御関数
                /// <summary>
                /// USBデバイスドライバから切断します。
                /// </summary>
                void Disconnect();
                /// <summary>
                /// 初期化された内部USBIDを返却します。
                /// </summary>
                /// <returns>USBID</returns>
                string GetUsbId();
                /// <summary>
                /// 現在の生値を取得します。
                /// </summary>
                /// <returns>センサ値</returns>
                int[] GetRawValues();
                /// <summary>
                /// サンプリングピリオドを取得します。
                /// </summary>
                /// <param name="sensorNo">センサの接続位置を示す番号</param>
                SamplingPeriod GetSamplingPeriod(int sensorNo);
                /// <summary>
                /// サンプリングピリオドを設定します。
                /// </summary>
                /// <param name="sensorNo">センサの接続位置を示す番号</param>
                /// <param name="samplingPeriod">サンプリングピリオド</param>
                void SetSamplingPeriod(int sensorNo, SamplingPeriod samplingPeriod);
                /// <summary>
                /// 実行時間測定を初期化します。
                /// </summary>
                void InitialReset();

                /// <summary>
                /// 実行時間の測定を実施します。
                /// </summary>
                /// <param name="dueTime">測定時間</param>
                /// <returns>
                /// 実行時間(us)
                /// </returns>
                int RunTimeReading(int dueTime);

                /// <summary>
                /// 内部動的読み込みバッファのアドレスを取得します。
                /// </summary>
                int GetDynamicReadBufferingAddress();

                /// <summary>
                /// 動的読み込みパラメータを設定します。
                /// </summary>
                /// <param name="isOnshot">Onshotフラグ。true の場合、bufferSize分のデータが取れたら、DynamicReadを終了する。
                ///                        false の場合、ResetDynamicReadsを呼び出すまで連続してDynamicReadを続行する。</param>
                /// <param name="bufferSize">バッファサイズ</param>
                /// <param name="interval">サンプリングタイム.</param>
                void SetDynamicReadParameter(bool isOnshot, int bufferSize, int interval);

                /// <summary>
                /// 動的読み込みのカウンタをリセットします。
                /// </summary>
                void ResetDynamicReads();

                /// <summary>
                /// 動的読み込みバッファから指定した範囲の値を取得します。
                /// </summary>
                /// <param name="startIndex">開始位置</param>
                /// <param name="count">取得件数</param>
                /// <returns>取得した値</returns>
                int[] GetDynamicReads(int startIndex, int count);

                /// <summary>
                /// 動的読み込みバッファ内のピーク値を入手する。
                /// </summary>
                /// <returns>ピーク値</returns>
                int GetDynamicReadPeakValue();

                /// <summary>
                /// 動的読み込みバッファ内のボトム値を入手する。
                /// </summary>
                /// <returns>ボトム値</returns>
                int GetDynamicReadBottomValue();

        #endregion
    }
}
