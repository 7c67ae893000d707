/*
 * Talks to a GT2 amplifier over its own UDP text protocol on a fixed port, mainly to read and
 * change the amplifier's network settings. Every operation is built from two primitives, a single
 * read (SR) and a single write (SW) on number 00. Each primitive is one send followed by one
 * receive on the same UdpClient, bounded by a timeout. Setting changes follow a fixed order: read
 * the current value, write only what differs, require the check data number to read 0, then write
 * 1 to the commit data number. Failures detected locally, such as an unparsable reply, return one
 * shared error response instead of an exception.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Keyence.AS.GTMonitor.Common.Extensions;
using Keyence.AS.GTMonitor.Model.Common;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint
{
    /// <summary>
    /// UDP通信エンドポイント
    /// </summary>
    /// <remarks>
    /// <para>GT2 AMPからの独自仕様の通信</para>
    /// <para>注）本クラスはアプリケーションから直接使用しないこと</para>
    /// </remarks>
    public class EndPointUdp
    {
        #region 属性
        /// <summary>
        /// ポート番号
        /// </summary>
        private const Int32 UDP_PORT_NO = 64000;
        /// <summary>
        /// 設定反映コマンド(SW,00,300,+000000001)
        /// </summary>
        private const Int32 COMMAND_COMMIT_SETTING = 300;
        /// <summary>
        /// 初期化コマンド(SW,00,301,+000000001)
        /// </summary>
        private const Int32 COMMAND_INITIALIZE_SETTING = 301;
        /// <summary>
        /// 設定状態確認コマンド(SR,00,302)
        /// </summary>
        private const Int32 COMMAND_CHECK_SETTING_VALUES = 302;
        /// <summary>
        /// IPアドレスの変更用コマンド(SW,00,310,+000000000)
        /// </summary>
        private const Int32 COMMAND_IP = 310;
        /// <summary>
        /// 現在IPアドレスの取得用コマンド(SR,00,314)
        /// </summary>
        private const Int32 COMMAND_CURRENT_IP = 314;
        /// <summary>
        /// サブネットアドレスの変更用コマンド(SW,00,320,+000000000)
        /// </summary>
        private const Int32 COMMAND_SUBNET = 320;
        /// <summary>
        /// 現在サブネットアドレスの取得用コマンド(SR,00,324)
        /// </summary>
        private const Int32 COMMAND_CURRENT_SUBNET = 324;
        /// <summary>
        /// ゲートウェイアドレスの変更用コマンド(SW,00,330,+000000000)
        /// </summary>
        private const Int32 COMMAND_GATEWAY = 330;
        /// <summary>
        /// 現在ゲートウェイアドレスの取得用コマンド(SR,00,334)
        /// </summary>
        private const Int32 COMMAND_CURRENT_GATEWAY = 334;
        /// <summary>
        /// ポート番号の変更用コマンド(SW,00,340,+000000000)
        /// </summary>
        private const Int32 COMMAND_PORT_NO = 340;

        /// <summary>
        /// 現在ポート番号の取得用コマンド(SR,00,341)
        /// </summary>
        private const Int32 COMMAND_CURRENT_PORT_NO = 341;

        /// <summary>
        /// エラー時に返す自作レスポンス
        /// </summary>
        private static readonly DeviceResponse ERROR_RESPONSE = new DeviceResponse("ER,SW,22");

        /// <summary>
        /// UDPクライアント
        /// </summary>
        private readonly UdpClient _client;

        /// <summary>
        /// 値コーディネーター
        /// </summary>
        private readonly SensorValueCoordinator _coodinator;

        /// <summary>
        /// エンドポイント
        /// </summary>
        private IPEndPoint _endPoint;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 新しいインスタンスを生成する
        /// </summary>
        /// <param name="ipAddress">IPアドレス</param>
        public EndPointUdp(IPAddress ipAddress)
        {
            // The UDP channel always uses port 64000, whatever port number the amplifier is told
            // to use through this class.
            _endPoint = new IPEndPoint(ipAddress, UDP_PORT_NO);

            _client = new UdpClient();
            // Connect fixes the default remote end, so each later send goes to this amplifier
            // without naming it again.
            _client.Connect(_endPoint);

            // The coordinator formats every value written on this channel, with a value length
            // of 9.
            _coodinator = new SensorValueCoordinator(9);
        }
        #endregion

        #region メソッド

        #region クライアント独自の送受信

        /// <summary>
        /// コマンドを送信しレスポンスを受信する（UDP独自仕様の拡張）
        /// </summary>
        /// <param name="data">データ</param>
        /// <param name="token">キャンセルトークン </param>
        public Task<string> SendAndReciveAsync(string data, CancellationToken token)
        {
            // The receive is chained after the send and reads from the same end point. Nothing
            // here pairs a reply with its request, so the next string received is taken as the
            // answer.
            return _client.SendStringAsync(data, token).ContinueWithSync(task => _client.RecieveStringAsync(_endPoint, token), token);
        }
        #endregion
        #region コマンド

        /// <summary>
        /// 1パラメータの読み出し（SR）を行う（UDP独自仕様の拡張）
        /// </summary>
        /// <param name="no">No指定</param>
        /// <param name="dataNo">データ番号001～063の指定</param>
        /// <param name="token">キャンセルトークン </param>
        /// <param name="timeoutSecconds">タイムアウトするまでのまでの秒数</param>
        public Task<DeviceResponse> SingleReadCommandAsync(
            Int32 no,
            Int32 dataNo,
            CancellationToken token,
            Int32 timeoutSecconds = 5)
        {
            // The request is "SR," plus a two-digit number and a three-digit data number. For
            // example, no 0 and data number 314 give "SR,00,314". The reply string becomes a
            // DeviceResponse if it arrives within the timeout.
            return SendAndReciveAsync(string.Format("SR,{0:00},{1:000}", no, dataNo), token).Timeout(TimeSpan.FromSeconds(timeoutSecconds)).ContinueWithSync(task => new DeviceResponse(task.Result), token);
        }

        /// <summary>
        /// 1パラメータの書き込み（SW）を行う
        /// </summary>
        /// <param name="no">指定番号</param>
        /// <param name="dataNo">データ番号001～063の指定</param>
        /// <param name="value">値</param>
        /// <param name="token">キャンセルトークン </param>
        /// <param name="timeoutSecconds">タイムアウトするまでのまでの秒数</param>
        public Task<DeviceResponse> SingleWriteCommandAsync(
            Int32 no,
            Int32 dataNo,
            string value,
            CancellationToken token,
            Int32 timeoutSecconds = 5)
        {
            // Uses the same framing with the value appended. For example, "SW,00,340," is followed
            // by the coordinator's text for the new port, and the value is sent exactly as given.
            return SendAndReciveAsync(string.Format("SW,{0:00},{1:000},{2}", no, dataNo, value), token)
                .Timeout(TimeSpan.FromSeconds(timeoutSecconds))
                .ContinueWithSync(task => new DeviceResponse(task.Result), token);
        }
        #endregion

        #region 機能

        /// <summary>
        /// ネットワーク設定情報を初期化する
        /// </summary>
        /// <param name="timeoutSecconds">タイムアウトするまでの時間</param>
        /// <returns>送信した設定値</returns>
        /// <remarks>
        /// 初期化するとユーザー設定は読み取り専用に変わります
        /// </remarks>
        public Task<DeviceResponse> InitializeNetworkSettings(Int32 timeoutSecconds = 5)
        {
            // Overloads without a token pass CancellationToken.None, so only the timeout can stop
            // those calls.
            return InitializeNetworkSettings(CancellationToken.None, timeoutSecconds);
        }

        /// <summary>
        /// ネットワーク設定情報を初期化する
        /// </summary>
        /// <param name="token">キャンセルトークン </param>
        /// <param name="timeoutSecconds">タイムアウトするまでの時間</param>
        /// <returns>送信した設定値</returns>
        /// <remarks>
        /// 初期化するとユーザー設定は読み取り専用に変わります
        /// </remarks>
        public Task<DeviceResponse> InitializeNetworkSettings(CancellationToken token, Int32 timeoutSecconds = 5)
        {
            // Writes 1 to data number 301 on number 00; the reply is returned without being
            // checked here.
            return SingleWriteCommandAsync(0, COMMAND_INITIALIZE_SETTING, _coodinator.ToSensorSendString(1), token, timeoutSecconds);
        }

        /// <summary>
        /// ネットワーク情報を設定する
        /// </summary>
        /// <param name="ipAddress">設定するIPアドレス</param>
        /// <param name="subnetAddress">設定するサブネットアドレス</param>
        /// <param name="gatewayAddress">設定するゲートウェイ</param>
        /// <param name="portNo">設定するポート番号</param>
        /// <param name="timeoutSecconds">タイムアウトするまでの時間</param>
        /// <returns>送信した設定値</returns>
        public Task<DeviceResponse> SetNetworkSettings(
            IPAddress ipAddress,
            IPAddress subnetAddress,
            IPAddress gatewayAddress,
            Int32 portNo,
            Int32 timeoutSecconds = 5)
        {
            return SetNetworkSettings(ipAddress,
                subnetAddress,
                gatewayAddress,
                portNo,
                CancellationToken.None,
                timeoutSecconds);
        }

        /// <summary>
        /// ネットワーク情報を設定する
        /// </summary>
        /// <param name="ipAddress">設定するIPアドレス</param>
        /// <param name="subnetAddress">設定するサブネットアドレス</param>
        /// <param name="gatewayAddress">設定するゲートウェイ</param>
        /// <param name="portNo">設定するポート番号</param>
        /// <param name="token">キャンセルトークン </param>
        /// <param name="timeoutSecconds">タイムアウトするまでの時間</param>
        /// <returns>送信した設定値</returns>
        public Task<DeviceResponse> SetNetworkSettings(
            IPAddress ipAddress,
            IPAddress subnetAddress,
            IPAddress gatewayAddress,
            Int32 portNo,
            CancellationToken token,
            Int32 timeoutSecconds = 5)
        {
            // The whole sequence runs on a worker thread and blocks on each step with .Result,
            // because each step depends on the previous reply. The task completes with the first
            // error response, or with the commit reply on success.
            return TaskEx.Run(() =>
            {
                try
                {
                    // Address, subnet and gateway are handled in that order by the same helper,
                    // each pairing its read base (314, 324, 334) with its write base (310, 320,
                    // 330). The first error stops the sequence before any later setting is
                    // touched.
                    var response = SetIpAddress(ipAddress, COMMAND_CURRENT_IP, COMMAND_IP, token, timeoutSecconds);
                    if (response.IsError)
                    {
                        return response;
                    }

                    response = SetIpAddress(subnetAddress, COMMAND_CURRENT_SUBNET, COMMAND_SUBNET, token, timeoutSecconds);
                    if (response.IsError)
                    {
                        return response;
                    }

                    response = SetIpAddress(gatewayAddress, COMMAND_CURRENT_GATEWAY, COMMAND_GATEWAY, token, timeoutSecconds);
                    if (response.IsError)
                    {
                        return response;
                    }

                    // The port is read from 341 and written to 340 only when it differs, so an
                    // unchanged port costs one exchange.
                    response = SingleReadCommandAsync(0, COMMAND_CURRENT_PORT_NO, token, timeoutSecconds).Result;
                    if (response.IsError)
                    {
                        return response;
                    }

                    int currentPortNo;
                    // If the reply's data number part did not parse, ValueText is null and
                    // TryParse fails, which is reported as the shared error response.
                    if (!int.TryParse(new SingleReadData(response).ValueText, out currentPortNo))
                    {
                        return ERROR_RESPONSE;
                    }

                    if (currentPortNo != portNo)
                    {
                        response = SingleWriteCommandAsync(0, COMMAND_PORT_NO, _coodinator.ToSensorSendString(portNo), token, timeoutSecconds).Result;
                        if (response.IsError)
                        {
                            return response;
                        }
                    }

                    // Data number 302 must read back as 0 before committing. Any other value, for
                    // example 1, stops here with the error response, and 300 is never written.
                    response = SingleReadCommandAsync(0, COMMAND_CHECK_SETTING_VALUES, token, timeoutSecconds).Result;
                    if (response.IsError)
                    {
                        return response;
                    }

                    int confirmRes;
                    if (!int.TryParse(new SingleReadData(response).ValueText, out confirmRes))
                    {
                        return ERROR_RESPONSE;
                    }

                    if (confirmRes != 0)
                    {
                        return ERROR_RESPONSE;
                    }

                    // Writing 1 to 300 is the last device step. It is sent even when no setting
                    // differed, because each earlier step skips only its own write.
                    response = SingleWriteCommandAsync(0, COMMAND_COMMIT_SETTING, _coodinator.ToSensorSendString(1), token, timeoutSecconds).Result;
                    if (response.IsError)
                    {
                        return response;
                    }

                    // Only after a successful commit does the client switch to the new address,
                    // again on port 64000, so later exchanges are sent there.
                    _endPoint = new IPEndPoint(ipAddress, UDP_PORT_NO);
                    _client.Connect(_endPoint);

                    return response;
                }
                catch (Exception ex)
                {
                    // Any exception becomes the shared error response rather than a failed task.
                    // This includes the AggregateException that .Result throws when a step fails
                    // or is cancelled.
                    return ERROR_RESPONSE;
                }
            }).Timeout(TimeSpan.FromSeconds(timeoutSecconds));
        }
        /// <summary>
        /// IPアドレスを設定する
        /// </summary>
        /// <returns>送信した設定値</returns>
        private DeviceResponse SetIpAddress(
            IPAddress ipAddress,
            Int32 getCommandNo,
            Int32 setCommandNo,
            CancellationToken token,
            Int32 timeoutSecconds = 5)
        {
            // GetAddressBytes gives four bytes for IPv4, and only the first four bytes are
            // compared and written.
            var setIpBytes = ipAddress.GetAddressBytes();
            var ips = new byte[4];

            // The current value is read one octet at a time from four consecutive data numbers,
            // for example 314, 315, 316 and 317 for the address. Each reply must parse as a byte
            // from 0 to 255.
            var response = SingleReadCommandAsync(0, getCommandNo, token, timeoutSecconds).Result;
            if (response.IsError)
            {
                return response;
            }

            if (!byte.TryParse(new SingleReadData(response).ValueText, out ips[0]))
            {
                return ERROR_RESPONSE;
            }

            response = SingleReadCommandAsync(0, getCommandNo + 1, token, timeoutSecconds).Result;
            if (response.IsError)
            {
                return response;
            }

            if (!byte.TryParse(new SingleReadData(response).ValueText, out ips[1]))
            {
                return ERROR_RESPONSE;
            }

            response = SingleReadCommandAsync(0, getCommandNo + 2, token, timeoutSecconds).Result;
            if (response.IsError)
            {
                return response;
            }

            if (!byte.TryParse(new SingleReadData(response).ValueText, out ips[2]))
            {
                return ERROR_RESPONSE;
            }

            response = SingleReadCommandAsync(0, getCommandNo + 3, token, timeoutSecconds).Result;
            if (response.IsError)
            {
                return response;
            }

            if (!byte.TryParse(new SingleReadData(response).ValueText, out ips[3]))
            {
                return ERROR_RESPONSE;
            }

            // When all four octets already match, nothing is written. The reply to the last read
            // is returned, and the caller only checks it for an error.
            if (setIpBytes.Take(4).SequenceEqual(ips))
            {
                //すでに設定されている場合はtrue
                return response;
            }

            // Octets are written in order to the four data numbers starting at the write base, for
            // example 192, 168, 0 and 10 to 310 through 313. A failure midway returns that reply,
            // and the octets already sent stay sent.
            response = SingleWriteCommandAsync(0, setCommandNo, _coodinator.ToSensorSendString(setIpBytes[0]), token, timeoutSecconds).Result;
            if (response.IsError)
            {
                return response;
            }

            response = SingleWriteCommandAsync(0, setCommandNo + 1, _coodinator.ToSensorSendString(setIpBytes[1]), token, timeoutSecconds).Result;
            if (response.IsError)
            {
                return response;
            }

            response = SingleWriteCommandAsync(0, setCommandNo + 2, _coodinator.ToSensorSendString(setIpBytes[2]), token, timeoutSecconds).Result;
            if (response.IsError)
            {
                return response;
            }

            // On success, the reply to the fourth write is the result.
            return SingleWriteCommandAsync(0, setCommandNo + 3, _coodinator.ToSensorSendString(setIpBytes[3]), token, timeoutSecconds).Result;
        }

        /// <summary>
        /// アンプのLED状態を切り替える
        /// </summary>
        /// <param name="value">ON/OFF</param>
        /// <param name="token">キャンセルトークン </param>
        /// <param name="timeoutSecconds">タイムアウトするまでの時間</param>
        public Task<DeviceResponse> ChangeAmpLedStateCommand(
            AmpLedValueType value,
            CancellationToken token,
            Int32 timeoutSecconds = 5)
        {
            try
            {
                // Any value other than Off switches the LED on, and the text is given directly
                // rather than through the coordinator.
                var ledValue = (value == AmpLedValueType.Off) ?
                    "+000000000" :
                    "+000000001";

                var task = SingleWriteCommandAsync(0, 350, ledValue, token, timeoutSecconds);

                // IsFaulted is read right after the call, so only a task that has already failed
                // by then is replaced with the error response. A later failure or timeout surfaces
                // through the returned task.
                return task.IsFaulted ? TaskEx.FromResult(() => ERROR_RESPONSE) : task;
            }
            catch (Exception exception)
            {
                // A synchronous exception while starting the exchange also becomes the error
                // response, returned as a task result.
                return TaskEx.FromResult(() => ERROR_RESPONSE);
            }
        }
        #endregion
        #endregion

        #region 通信設定

        /// <summary>
        /// 現在のポート番号を取得する
        /// </summary>
        /// <param name="timeoutSecconds">タイムアウトするまでの時間</param>
        /// <returns>現在のポート番号（SRのYResponseが返る）</returns>
        public Task<DeviceResponse> GetCurrentPortNo(Int32 timeoutSecconds = 5)
        {
            return GetCurrentPortNo(CancellationToken.None, timeoutSecconds);
        }
        /// <summary>
        /// 現在のポート番号を取得する
        /// </summary>
        /// <param name="token">キャンセルトークン </param>
        /// <param name="timeoutSecconds">タイムアウトするまでの時間</param>
        /// <returns>現在のポート番号（SRのYResponseが返る）</returns>
        public Task<DeviceResponse> GetCurrentPortNo(CancellationToken token, Int32 timeoutSecconds = 5)
        {
            // Returns the raw SR reply from 341; the caller parses the port from its value text.
            return SingleReadCommandAsync(0, COMMAND_CURRENT_PORT_NO, token, timeoutSecconds);
        }
        /// <summary>
        /// ポート番号を変更する
        /// </summary>
        /// <param name="portNo">ポート番号</param>
        /// <param name="timeoutSecconds">タイムアウトするまでの時間</param>
        /// <returns>送信した設定値</returns>
        public Task<DeviceResponse> ChangePortNoCommand(Int32 portNo, Int32 timeoutSecconds = 5)
        {
            // Without a token, only the timeout can end the exchange.
            return ChangePortNoCommand(portNo, CancellationToken.None, timeoutSecconds);
        }
        /// <summary>
        /// ポート番号を変更する
        /// </summary>
        /// <param name="portNo">ポート番号</param>
        /// <param name="token">キャンセルトークン </param>
        /// <param name="timeoutSecconds">タイムアウトするまでの時間</param>
        /// <returns>送信した設定値</returns>
        public Task<DeviceResponse> ChangePortNoCommand(Int32 portNo, CancellationToken token, Int32 timeoutSecconds = 5)
        {
            // Follows the same pattern as SetNetworkSettings, but for the port alone: read,
            // compare, write, check, commit, each step blocking on a worker thread.
            return TaskEx.Run(() =>
            {
                try
                {
                    var response = SingleReadCommandAsync(0, COMMAND_CURRENT_PORT_NO, token, timeoutSecconds).Result;

                    if (response.IsError)
                    {
                        return response;
                    }

                    int currentPortNo;
                    if (!int.TryParse(new SingleReadData(response).ValueText, out currentPortNo))
                    {
                        return ERROR_RESPONSE;
                    }

                    // An unchanged port returns the read reply and skips both the check and the
                    // commit, unlike SetNetworkSettings, which always commits.
                    if (currentPortNo == portNo)
                    {
                        return response;
                    }

                    response = SingleWriteCommandAsync(0, COMMAND_PORT_NO, _coodinator.ToSensorSendString(portNo), token, timeoutSecconds).Result;
                    if (response.IsError)
                    {
                        return response;
                    }

                    // As in SetNetworkSettings, 302 must read 0 before 1 is written to 300.
                    response = SingleReadCommandAsync(0, COMMAND_CHECK_SETTING_VALUES, token, timeoutSecconds).Result;
                    if (response.IsError)
                    {
                        return response;
                    }

                    int confirmRes;
                    if (!int.TryParse(new SingleReadData(response).ValueText, out confirmRes))
                    {
                        return ERROR_RESPONSE;
                    }

                    if (confirmRes != 0)
                    {
                        return ERROR_RESPONSE;
                    }

                    // The client is not reconnected here, because the UDP port stays 64000
                    // whatever port number was just set.
                    response = SingleWriteCommandAsync(0, COMMAND_COMMIT_SETTING, _coodinator.ToSensorSendString(1), token, timeoutSecconds).Result;
                    if (response.IsError)
                    {
                        return response;
                    }

                    return response;
                }
                catch (Exception ex)
                {
                    // Every exception ends as the shared error response, so callers see failures
                    // only through the returned response.
                    return ERROR_RESPONSE;
                }
            }).Timeout(TimeSpan.FromSeconds(timeoutSecconds));
        }
        #endregion
    }
}
