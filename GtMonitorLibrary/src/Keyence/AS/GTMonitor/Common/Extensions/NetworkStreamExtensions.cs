/*
 * Task-returning helpers over NetworkStream that wrap the BeginRead/EndRead and
 * BeginWrite/EndWrite pairs with Task.Factory.FromAsync. Writers encode text as ASCII and append
 * CRLF. The string reader returns only the first line of what one read delivered. The readers
 * report a faulted read as an empty string or null instead of a faulted task.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.IO;

namespace Keyence.AS.GTMonitor.Common.Extensions
{
    /// <summary>
    /// ネットワークストリームの拡張メソッドを定義した静的クラスです。
    /// </summary>
    public static class NetworkStreamExtensions
    {
        /// <summary>
        /// 文字列を非同期で読み取ります。
        /// </summary>
        /// <param name="stream">ネットワークストリーム</param>
        /// <param name="bufferLength">バッファ長［byte］</param>
        /// <returns>文字列［string］</returns>
        public static Task<string> ReadStringAsync(this NetworkStream stream, int bufferLength = 1024)
        {
            // A single read is issued, so the result holds only what that one read delivered, at
            // most bufferLength bytes.
            var buffer = new byte[bufferLength];
            return Task<int>.Factory
                .FromAsync(
                    stream.BeginRead,
                    stream.EndRead,
                    buffer, 0, buffer.Length,
                    null)
                .ContinueWithSync(task =>
                {
                    // A failed read gives an empty string instead of rethrowing.
                    if (task.Exception != null) return string.Empty;

                    if (task.Exception == null && task.Result < buffer.Length)
                    {
                        // The buffer is trimmed to the bytes actually read, so 12 bytes read into
                        // a 1024-byte buffer decode to 12 characters, with no trailing NUL
                        // characters.
                        Array.Resize(ref buffer, task.Result);
                    }
                    // Returns the text before the first CR or LF: "OK\r\n" gives "OK". When zero
                    // bytes were read, ReadLine on the empty string returns null.
                    return new StringReader(Encoding.ASCII.GetString(buffer)).ReadLine();
                });
        }

        /// <summary>
        /// 文字列を書き込みます。
        /// </summary>
        /// <param name="stream">ネットワークストリーム</param>
        /// <param name="data">文字列［string］</param>
        public static void WriteString(this NetworkStream stream, string data)
        {
            // Appends the CRLF terminator, then writes and flushes synchronously.
            var buffer = Encoding.ASCII.GetBytes(data + "\r\n");
            stream.Write(buffer, 0, buffer.Length);
            stream.Flush();
        }

        /// <summary>
        /// 文字列を非同期で書き込みます。
        /// </summary>
        /// <param name="stream">ネットワークストリーム</param>
        /// <param name="data">文字列［string］</param>
        public static Task WriteStringAsync(this NetworkStream stream, string data)
        {
            var buffer = Encoding.ASCII.GetBytes(data + "\r\n");
            return Task.Factory
                .FromAsync(
                    stream.BeginWrite,
                    stream.EndWrite,
                    buffer, 0, buffer.Length,
                    null)
                .ContinueWithSync(task =>
                {
                    // Flushes only after the write has completed; a failed write faults the
                    // returned task.
                    task.Wait();
                    stream.Flush();
                });
        }

        /// <summary>
        /// バイト配列を非同期で読み取ります
        /// </summary>
        /// <param name="stream">ネットワークストリーム</param>
        /// <param name="bufferLength">バッファ長［byte］</param>
        /// <returns></returns>
        public static Task<byte[]> ReadAsync(this NetworkStream stream, int bufferLength = 1024)
        {
            var buffer = new byte[bufferLength];
            return Task<int>.Factory
                .FromAsync(
                    stream.BeginRead,
                    stream.EndRead,
                    buffer, 0, buffer.Length,
                    null)
                .ContinueWithSync(task =>
                {
                    // A failed read gives null instead of an exception.
                    if (task.Exception != null) return null;

                    if (task.Exception == null && task.Result < buffer.Length)
                    {
                        // A zero-byte read, as at end of stream, gives an empty array.
                        Array.Resize(ref buffer, task.Result);
                    }
                    return buffer;
                });
        }

        /// <summary>
        /// バイト配列を非同期で書き込みます。
        /// </summary>
        /// <param name="stream">ネットワークストリーム</param>
        /// <param name="bytes">バイト配列</param>
        public static Task WriteAsync(this NetworkStream stream, byte[] bytes)
        {
            return Task.Factory
                .FromAsync(
                    stream.BeginWrite,
                    stream.EndWrite,
                    bytes, 0, bytes.Length,
                    null)
                .ContinueWithSync(task =>
                {
                    // Wait rethrows a write failure, which faults the returned task before Flush
                    // runs.
                    task.Wait();
                    stream.Flush();
                });
        }
    }
}
