/*
 * Bundles the overall error state of a write with the individual device responses, and reports
 * whether the write succeeded as a whole.
 */
using System;
using System.Linq;
using Keyence.AS.GTMonitor.Model.Sensor.Types;


namespace Keyence.AS.GTMonitor.Model.Sensor.Data
{
    /// <summary>
    /// 測定値書き込み時のレスポンス
    /// </summary>
    public class WriteDataResponse
    {
        /// <summary>
        /// エラー理由
        /// </summary>
        public ErrorStatus ErrorStatus { get; private set; }

        /// <summary>
        /// デバイスレスポンス
        /// </summary>
        public DeviceResponse[] Responses { get; private set; }

        /// <summary>
        /// チェック結果
        /// </summary>
        public Boolean IsValid
        {
            get
            {
                // The write is valid only when the status is None and no response is an error. An
                // empty array counts as valid, and Responses is not examined at all when the
                // status already differs from None.
                return
                    ErrorStatus == ErrorStatus.None
                    &&Responses.All(c => !c.IsError);
            }
        }

        /// <summary>
        /// 新しいインスタンスを生成する
        /// </summary>
        /// <param name="errorStatus">エラー情報</param>
        /// <param name="responses">レスポンス</param>
        public WriteDataResponse(ErrorStatus errorStatus, DeviceResponse[] responses)
        {
            ErrorStatus = errorStatus;
            Responses = responses;
        }
    }
}
