/*
 * Task wrappers over UdpClient's BeginReceive and BeginSend, built on TaskCompletionSource with
 * optional cancellation. Cancelling only completes the task as cancelled and does not stop the
 * pending socket operation. Because TrySet is used, whichever of completion or cancellation comes
 * first decides the outcome. Text is ASCII, and sends append CRLF.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Text;
using System.IO;
using System.Threading;

namespace Keyence.AS.GTMonitor.Common.Extensions
{
    /// <summary>
    /// UDP/IPネットワークサービスの拡張メソッドを定義した静的クラスです。
    /// </summary>
    public static class UdpClientExtensions
    {
        /// <summary>
        /// 文字列を非同期で受信します
        /// </summary>
        /// <param name="client">UDP/IPネットワークサービス</param>
        /// <param name="endpoint">ネットワーク位置</param>
        /// <param name="token">キャンセレーショントークン</param>
        /// <returns>文字列［string］</returns>
        public static Task<string> RecieveStringAsync(this UdpClient client, IPEndPoint endpoint, CancellationToken token)
        {
            var tcs = new TaskCompletionSource<byte[]>();
            // Starts as an empty registration and is replaced when the token can be cancelled. The
            // callback disposes whichever registration the variable holds when it runs.
            var ctr = new CancellationTokenRegistration();
            var callBack = new AsyncCallback(ar =>
                {
                    ctr.Dispose();
                    try
                    {
                        // EndReceive stores the sender in the lambda's captured copy of the
                        // endpoint parameter, so the caller never sees it.
                        var buffer = client.EndReceive(ar, ref endpoint);
                        tcs.TrySetResult(buffer);
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                });

            if (token.CanBeCanceled)
            {
                ctr = token.Register(() =>
                {
                    // Completes the task as cancelled while the receive itself keeps running.
                    tcs.TrySetCanceled();
                });
            }
            client.BeginReceive(callBack, null);
            return tcs.Task.ContinueWithSync(task =>
            {
                // Decodes the datagram and returns its first line. If the receive faulted or was
                // cancelled, task.Result throws here.
                return new StringReader(Encoding.ASCII.GetString(task.Result)).ReadLine();
            });
        }

        /// <summary>
        /// 文字列を送信します
        /// </summary>
        /// <param name="client">UDP/IPネットワークサービス</param>
        /// <param name="data">文字列［string］</param>
        public static void SendString(this UdpClient client, string data)
        {
            var buffer = Encoding.ASCII.GetBytes(data + "\r\n");
            // The Send overload without an endpoint needs a client already connected to a default
            // remote host.
            client.Send(buffer, buffer.Length);
        }

        /// <summary>
        /// 文字列を非同期で送信します
        /// </summary>
        /// <param name="client">UDP/IPネットワークサービス</param>
        /// <param name="data">文字列［string］</param>
        /// <param name="token">キャンセレーショントークン</param>
        /// <returns>文字列［string］</returns>
        public static Task<int> SendStringAsync(this UdpClient client, string data, CancellationToken token)
        {
            var tcs = new TaskCompletionSource<int>();
            var ctr = new CancellationTokenRegistration();
            var callBack = new AsyncCallback(
                ar =>
                {
                    ctr.Dispose();
                    try
                    {
                        // The result is the number of bytes sent, including CRLF: "MS" gives 4.
                        tcs.TrySetResult(client.EndSend(ar));
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                });
            
            if (token.CanBeCanceled)
            {
                ctr = token.Register(() =>
                {
                    tcs.TrySetCanceled();
                });
            }

            byte[] buf = Encoding.ASCII.GetBytes(data + "\r\n");
            // This also sends without an endpoint, so the client must be connected.
            client.BeginSend(buf, buf.Length, callBack, null);

            // Returns the completion-source task directly, with no further continuation.
            return tcs.Task;
        }
    }
}
