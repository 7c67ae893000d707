/*
 * Talks to a device over a serial port: the constructor builds the SerialPort from the RS-232C
 * settings, OpenAsync configures and opens it, Send writes commands, and the DataReceived handler
 * passes replies to the base class as raw bytes or parsed lines depending on IsBinaryMode.
 * InitializeAsync, run after opening, probes the read-only state, counts sensors from one
 * output-value reply and checks each one. Two commands are answered locally without device
 * traffic, and Dispose detaches the handlers before releasing the port.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Keyence.AS.GTMonitor.Common.Extensions;
using Keyence.AS.GTMonitor.Common.Helper;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication;
using System.IO.Ports;
using Keyence.AS.GTMonitor.Model.Sensor.Types;


namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint
{
    internal class DeviceEndPointRs232C : DeviceEndPointBase
    {
        /// <summary>
        /// InitializeAsync compares each sensor's read at 99/60+i with this value; any other value
        /// marks that sensor Offline.
        /// </summary>
        private const int GT2_PRODUCT_CODE = 0x4218;

        private bool _disposed = false;

        private readonly SerialPort _serialPort;

        internal DeviceEndPointRs232C(CommunicationSettingRs232C setting) : base(setting)
        {
            // Enum values are cast straight to what SerialPort expects, so each BaudRateType,
            // ParityType and DataBitsType value must equal the baud rate, Parity member and bit
            // count it represents.
            _serialPort = new SerialPort(
                setting.PortName, (int)setting.BaudRate, (Parity)setting.Parity, (int)setting.DataBits );

            _serialPort.DataReceived += _serialPort_DataReceived;
            _serialPort.ErrorReceived += _serialPort_ErrorReceived;
        }


        /// <summary>
        ///     エラー受信時に行われる処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _serialPort_ErrorReceived( object sender, SerialErrorReceivedEventArgs e )
        {
            var message = string.Format( "{0} Occurred in [{1}]", e.EventType, Setting.Id );
            LoggerManager.Logger.LogError( message );
        }

        /// <summary>
        ///     受信時に行われる処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _serialPort_DataReceived( object sender, SerialDataReceivedEventArgs e )
        {
            // An Eof event is not forwarded as a reply.
            if ( e.EventType == SerialData.Eof ) return;


            // 以降、データ受信時
            try
            {
                if ( IsBinaryMode ) // バイナリモードの場合
                {
                    // Reads only the bytes buffered at this moment, so a message split across
                    // events arrives as several OnRawDataRacieved calls.
                    var buffer = new byte[_serialPort.BytesToRead];

                    _serialPort.Read( buffer, 0, buffer.Length );

                    OnRawDataRacieved( buffer );
                }
                else // DataMode
                {
                    // ReadLine waits up to the 500 ms ReadTimeout for a line ended by the \r\n set
                    // in OpenAsync; a timeout lands in the catch below and is only logged.
                    var response = new DeviceResponse( _serialPort.ReadLine() );

                    OnDeviceResponseRacieved( response );
                }
            }
            catch ( Exception exception )
            {
                LoggerManager.Logger.LogError( "[{0}] : 受信データ取得中に例外発生 :\r\n{1}", Setting.Id, exception );
            }
        }


        public override Task<bool> OpenAsync()
        {
            return TaskEx.FromResult(() =>
            {
                // These are set before Open so they hold from the first read and write; WriteLine
                // in Send appends this line ending.
                _serialPort.NewLine = "\r\n";
                _serialPort.ReadTimeout = 500;
                _serialPort.WriteTimeout = 500;

                try
                {
                    _serialPort.Open();

                    // Clears bytes left over from before the open so the first reply parsed
                    // answers a command sent from now on.
                    _serialPort.DiscardInBuffer();
                    _serialPort.DiscardOutBuffer();

                    _serialPort.DtrEnable = true;
                    _serialPort.RtsEnable = true;
                    SerialPortReceivePump.Start(_serialPort);
                }
                catch ( Exception )
                {
                    // On failure the port is closed again so a later OpenAsync starts from a
                    // closed port; the exception still reaches the caller. The buffers of a port
                    // that never opened cannot be cleared, so that is skipped.
                    if ( _serialPort.IsOpen )
                    {
                        _serialPort.DiscardInBuffer();
                        _serialPort.DiscardOutBuffer();
                    }
                    _serialPort.Close();

                    throw;
                }

                return GetIsOpened();
            });
        }

        public override Task<bool> CloseAsync()
        {
            return TaskEx.FromResult( () =>
            {
                // SerialPort's Discard methods throw InvalidOperationException on a closed port,
                // so this expects an open port. The result is IsOpen after Close, so false means
                // the close took effect.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();

                _serialPort.Close();

                return _serialPort.IsOpen;
            } );
        }

        public override void Send(string data)
        {
            // Commands sent while the port is closed are dropped without error.
            if (IsOpened) _serialPort.WriteLine( data );
        }

        /// <summary>
        ///     グループコマンドで使用する
        /// </summary>
        /// <param name="bytes"></param>
        public override void Send(byte[] bytes)
        {
            if (IsOpened) _serialPort.Write( bytes, 0, bytes.Length );
        }


        public override Task<DeviceDescription> InitializeAsync( DeviceTypes deviceType )
        {
            // Without an open port a placeholder is returned: empty strings, read-only true and no
            // sensors.
            if (!IsOpened) return TaskEx.FromResult(() => new DeviceDescription( string.Empty, string.Empty, string.Empty, true, new SensorDescription[0] ) );

            // IsReadOnlyAsync runs twice; only the second result, task.Result below, becomes the
            // description's read-only flag.
            return IsReadOnlyAsync()
                .ContinueWithSync( _ => IsReadOnlyAsync() )
                .ContinueWithSync(task => ReadOutputValueAsyncCommandAsync(CancellationToken.None, 5)
                    .ContinueWithSync(c =>
                    {
                        var setting = (CommunicationSettingRs232C) Setting;

                        if (c.Result.IsError)
                        {
                            return new DeviceDescription(setting.TypeCode, string.Empty, string.Empty, true,
                                new SensorDescription[0]);
                        }

                        // The sensor count is the number of comma-separated fields in the
                        // output-value reply; three fields give i = 0, 1, 2 and reads at 99/60, 61
                        // and 62. The Select is lazy and runs, blocking on each .Result, when
                        // ToArray is called below.
                        var list = Enumerable.Range(0, c.Result.Value.Split(',').Length).Select(i =>
                        {
                            var deviceResponse = SingleReadCommandAsync(99, 60 + i).Result;

                            // A failed read or a value other than GT2_PRODUCT_CODE gives Offline;
                            // only a matching sensor has its status fetched from
                            // GetErrorStatusAsync.
                            return new SensorDescription(setting.TypeCode, GetSensorId( Setting.Id, i ), string.Empty,
                                            deviceResponse.IsError ||
                                            int.Parse( new SingleReadData( deviceResponse ).ValueText ) !=
                                            GT2_PRODUCT_CODE
                                                   ? ErrorStatus.Offline
                                                   : GetErrorStatusAsync( i, CancellationToken.None, 5 ).Result);
                        } );

                        return new DeviceDescription(setting.TypeCode, string.Empty, string.Empty,
                            task.Result, list.ToArray());
                    }));
        }

        public override Task<bool> IsReadOnlyAsync()
        {
            // True when the read faults, returns an error or reads 0; the || order tests Exception
            // first so Result is never read on a faulted task.
            return SingleReadCommandAsync( 99, 0x32 )
                    .ContinueWithSync( task => task.Exception != null
                                            || task.Result.IsError
                                            || int.Parse( new SingleReadData( task.Result ).ValueText ) == 0 );

        }

        public override Task<DeviceResponse> AllWriteCommandAsync( int dataNo, string value )
        {
            // dataNo 5 and value "1" send "AW,005,1"; only a response whose Command is "AW" is
            // taken as the reply.
            return SendAndResponseAsync( string.Format( "AW,{0:000},{1}", dataNo, value ), response => response.Command == "AW" );
        }


        public override Task<DeviceResponse> InitialResetCommand( int sensorNo )
        {
            // Writes 0 then 1 to the same address; the returned task carries the second write's
            // response, and the first write's result is not checked.
            return SingleWriteCommandAsync( sensorNo, 0x36, "0" )
                    .ContinueWithSync( _ => SingleWriteCommandAsync( sensorNo, 0x36, "1" ) );
        }
        public override Task<DeviceResponse> ResetCommand( int sensorNo )
        {
            return SingleWriteCommandAsync( sensorNo, 0x35, "0" )
                    .ContinueWithSync( _ => SingleWriteCommandAsync( sensorNo, 0x35, "1" ) );
        }
        public override Task<DeviceResponse> PresetCommand( int sensorNo )//無
        {
            // No device traffic: a success line is built locally, so sensorNo 3 gives
            // "SW,03,000,OK".
            return TaskEx.FromResult(() => new DeviceResponse(string.Format("SW,{0:00},000,OK", sensorNo)));
        }
        public override Task<DeviceResponse> PresetResetCommand( int sensorNo )//無
        {
            return TaskEx.FromResult( () => new DeviceResponse( string.Format( "SW,{0:00},000,OK", sensorNo ) ) );

        }
        public override Task<DeviceResponse> ChangeLedStateCommand( LedValueType value )
        {
            // LED control always throws on this endpoint.
            throw new InvalidOperationException();
        }

        public override Task<DeviceResponse> ChangeAmpLedStateCommand( AmpLedValueType value )
        {
            throw new InvalidOperationException();
        }

        public override bool GetIsOpened()
        {
            return _serialPort.IsOpen;
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                // Handlers are detached before the port is disposed so later port events do not
                // call into this endpoint.
                _serialPort.DataReceived -= _serialPort_DataReceived;
                _serialPort.ErrorReceived -= _serialPort_ErrorReceived;
                _serialPort.Dispose();
            }

            _disposed = true;

            base.Dispose( disposing ); // 親のDisposeメソッドも呼び出す
        }
    }
}
