/*
 * Talks to a sensor controller or an emulator over one TCP connection using comma-separated text
 * commands (SR read, SW write, AW) and maps the DeviceEndPointBase operations onto them. OpenAsync
 * connects and starts RecieveData, a self-rearming read loop that turns each received chunk into a
 * raw-data or device-response event. Each request passes SendAndResponseAsync a check on the
 * reply's command field. The emulation flag, fixed at construction, sets the sensor-number offset,
 * the data-number remapping in ConvertNo and ConvertValue, and which numbers the reset and LED
 * commands write. A read or write failure closes the connection, and later sends return without
 * writing until it is reopened.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Keyence.AS.GTMonitor.Common.Extensions;
using Keyence.AS.GTMonitor.Common.Helper;
using Keyence.AS.GTMonitor.Model.Common;
using Keyence.AS.GTMonitor.Model.Data;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor.EndPoint
{
  internal class DeviceEndPointEther:DeviceEndPointBase
  {
	private const int GT2_7_PRODUCT_CODE = 0x4006;
	private const int GT2_7C_PRODUCT_CODE = 0x4007;
	private const int GT2_7MC_PRODUCT_CODE = 0x4008;
	private const int GT2_100_PRODUCT_CODE = 0x4010;
	private const int GT2_100C_PRODUCT_CODE = 0x4011;
	/// <summary>
	/// Data numbers placed in SR/SW commands; in emulation mode ConvertNo may remap them, e.g.
	/// COMMAND_ERROR_STATUS 0x21 is sent as 6.
	/// </summary>
	private const int COMMAND_PRODUCT_CODE = 0xc1;
	private const int COMMAND_ERROR_STATUS = 0x21;
	private const int COMMAND_INITIAL_RESET = 0x5;
	private const int COMMAND_RESET = 0x3;
	private const int COMMAND_AMP_REVISION = 0xc2;
	private const int COMMAND_HEAD_TYPE = 0xc3;
	private const int COMMAND_HEAD_SERIAL = 0xc5;
	private const int COMMAND_AMP_TYPE = 0xcc;
	private const int COMMAND_AMP_SERIAL = 0xcd;
	/// <summary>
	/// Product codes InitializeAsync accepts as a connected sensor on a controller; any other code
	/// is reported as Offline without reading its error status.
	/// </summary>
	private static readonly Int32[] VALID_PRODUCTS = new Int32[] {
		GT2_7_PRODUCT_CODE, GT2_7C_PRODUCT_CODE, GT2_7MC_PRODUCT_CODE, GT2_100_PRODUCT_CODE, GT2_100C_PRODUCT_CODE};
	/// <summary>
	/// Returned by CommandTimeOutSpan for use by the base class.
	/// </summary>
	private static readonly TimeSpan COMMAND_TIME_OUT_SPAN = TimeSpan.FromSeconds(30.0);
	#region Private Static Fields

	/// <summary>エミュレータコマンドを実チャンネルコマンドに読み替えるテーブル</summary>
	private static readonly Dictionary<Int32, Int32> DATA_NO_MAPPING_TABLE = new Dictionary<Int32, Int32> {
		{ 0x21, 6 }, { 0x41, 61 }, { 0x42, 62 },
		{ 0x84, 103 }, { 0x8f, 114 }};

	/// <summary>エミュレータの現在の設定情報を保持するコントローラ</summary>
	private static readonly ValueCoordinator EMULATOR_COORDINATOR = ValueCoordinatorFactory.Create("GT2-UB1");

	#endregion Private Static Fields
	#region Private Fields

	/// <summary>
	/// Set once Dispose has run, so a second call returns at once.
	/// </summary>
	private bool _disposed;
	private TcpClient _client;
	private NetworkStream _stream;
	/// <summary>
	/// Added to every sensor number sent: 0 for the emulator, 1 for a controller, so sensor 0 goes
	/// out as "00" or "01".
	/// </summary>
	private readonly Int32 _offset;
	private readonly Boolean _isEmulation;

	#endregion Private Fields

	#region Internal Constructors

	/// <summary>TCPクライアント向けコンストラクタ</summary>
	/// <param name="setting">通信設定</param>
	internal DeviceEndPointEther(CommunicationSettingEthernet setting)
	  : base(setting)
	{
	  this._isEmulation = setting.IsEmuration;
	  this._offset = this._isEmulation ? 0 : 1;
	}

	#endregion Internal Constructors
	#region Protected Properties

	protected override TimeSpan CommandTimeOutSpan
	{
	  get { return COMMAND_TIME_OUT_SPAN; }
	}

	#endregion Protected Properties
	#region Protected Methods

	/// <summary>
	/// Closing waits synchronously on CloseAsync and happens only when disposing is true.
	/// </summary>
	protected override void Dispose(Boolean disposing)
	{
	  if (this._disposed)
	  {
		return;
	  }

	  if (disposing)
	  {
		this.CloseAsync().Wait();
	  }

	  this._disposed = true;
	  base.Dispose(disposing);
	}

	/// <summary>
	/// Turns any failure other than cancellation into a local "ER,&lt;cmd&gt;,Error occurred"
	/// reply, where cmd is the first two characters of data (e.g. "SR"), so callers get an ER
	/// response instead of a faulted task; cancelled tasks pass through unchanged.
	/// </summary>
	protected override Task<DeviceResponse> SendAndResponseWithRetryAsync(
	String data, Func<DeviceResponse, Boolean> conditionFunc, TimeSpan timeout, CancellationToken token)
	{
	  String command = data.Substring(0, 2);
	  return this.SendAndResponseAsync(data, conditionFunc)
		.ContinueWithSync(task =>
	  {
		if ((task.Exception != null) && (!task.Exception.Flatten().InnerExceptions.Any(ex => ex is TaskCanceledException)))
		{
		  return TaskEx.FromResult(() => new DeviceResponse(String.Format("ER,{0},Error occurred", command)));
		}

		return task;
	  });
	}

	#endregion Protected Methods
	#region Public Methods

	public override Task<Boolean> OpenAsync()
	{
	  if (this.IsOpened)
	  {
		return TaskEx.FromResult(() => this.IsOpened);
	  }

	  // A new client is made on each open; NoDelay sends each short command at once instead of
	  // buffering it.
	  this._client = new TcpClient { NoDelay = true };
	  CommunicationSettingEthernet setting = (CommunicationSettingEthernet)this.Setting;
	  return Task.Factory.FromAsync(this._client.BeginConnect, this._client.EndConnect, setting.IpEndPoint.Address, setting.IpEndPoint.Port, null)
		.ContinueWithSync(task =>
	  {
		// Runs whether the connect succeeded or failed; the socket state, not the task outcome,
		// decides the result.
		if (!this.GetIsOpened())
		{
		  // The client that failed to connect is closed here; the next open makes a new one.
		  this._client.Close();
		  return false;
		}

		// The stream must be assigned before the read loop starts, since RecieveData reads from it
		// immediately.
		this._stream = this._client.GetStream();
		this.RecieveData();
		return true;
	  })
		.HandleExeption(this.GetIsOpened, "タスク", LogLevelType.Error);
	}

	/// <summary>
	/// Closes the stream before the client and clears both, so GetIsOpened and Send treat the
	/// endpoint as closed; once the body runs the result is false.
	/// </summary>
	public override Task<Boolean> CloseAsync()
	{
	  return TaskEx.Run(() =>
	  {
		if (this._stream != null)
		{
		  this._stream.Close();
		  this._stream = null;
		}

		if (this._client != null)
		{
		  this._client.Close();
		  this._client = null;
		}

		return this.GetIsOpened();
	  });
	}

	/// <summary>
	/// Does nothing when closed or when the stream is gone; a write failure closes the connection
	/// before the exception is rethrown.
	/// </summary>
	public override void Send(String data)
	{
	  if (!this.IsOpened)
	  {
		return;
	  }

	  try
	  {
		if (this._stream == null) { return; }
		this._stream.WriteString(data);
	  }
	  catch (Exception)
	  {
		this.CloseAsync().Wait();
		throw;
	  }
	}

	public override void Send(Byte[] bytes)
	{
	  if (!this.IsOpened)
	  {
		return;
	  }

	  try
	  {
		if (this._stream == null) { return; }
		this._stream.Write(bytes, 0, bytes.Length);
	  }
	  catch (Exception)
	  {
		this.CloseAsync().Wait();
		throw;
	  }
	}

	public override Task<DeviceDescription> InitializeAsync(DeviceTypes deviceType)
	{
	  if (!this.IsOpened)
	  {
		return TaskEx.FromResult(() => DeviceDescription.OfflineDescription);
	  }

	  if (!this._isEmulation) // SensorController
	  {
		// Controller path: the count of comma-separated fields in the output-value reply gives the
		// number of sensors; an error reply yields a description flagged as error with no sensors.
		return this.ReadOutputValueAsyncCommandAsync(CancellationToken.None, 5)
		  .ContinueWithSync(task =>
		{
		  CommunicationSettingEthernet setting = (CommunicationSettingEthernet)this.Setting;

		  if (task.Result.IsError)
		  {
			return new DeviceDescription(setting.TypeCode, String.Empty, String.Empty, true, new SensorDescription[] { });
		  }

		  return new DeviceDescription(setting.TypeCode, String.Empty, String.Empty, false, Enumerable.Range(0, task.Result.Value.Split(',').Length)
			.Select(i =>
		  {
			// Sensors are queried one after another, blocking on Result inside the continuation.
			DeviceResponse response = this.SingleReadCommandAsync(i, COMMAND_PRODUCT_CODE).Result;
			// Characters 6 to 9 of the product-code reply are parsed as hex; e.g. "4010" gives
			// 0x4010, a listed code, so the error status is read.
			return new SensorDescription(setting.TypeCode, GetSensorId(this.Setting.Id, i), String.Empty, VALID_PRODUCTS.Contains(Int32.Parse(new SingleReadData(response).ValueText.Substring(6, 4), NumberStyles.AllowHexSpecifier)) ? this.GetErrorStatusAsync(i, CancellationToken.None, 5).Result : ErrorStatus.Offline);
		  })
			.ToArray());
		});
	  }
	  else // Emulator
	  {
		// Emulator path: amp type, revision and serial are read once from channel 0, and a failed
		// read leaves that field empty.
		return this.ReadOutputValueAsyncCommandAsync(CancellationToken.None, 5)
		  .ContinueWithSync(task =>
		{
		  if (task.Result.IsError) { return DeviceDescription.OfflineDescription; }

		  String topRevision = String.Empty;
		  String ampType = String.Empty;
		  String topSerialNo = String.Empty;
		  String headType = String.Empty;
		  String headSerialNo = String.Empty;
		  try
		  {
			DeviceResponse response = this.SingleReadCommandAsync(0, COMMAND_AMP_TYPE).Result;
			if (!response.IsError)
			{
			  ampType = new SingleReadData(response).ValueText.TrimEnd();
			}

			response = this.SingleReadCommandAsync(0, COMMAND_AMP_REVISION).Result;
			if (!response.IsError)
			{
			  topRevision = new SingleReadData(response).ValueText;
			}

			response = this.SingleReadCommandAsync(0, COMMAND_AMP_SERIAL).Result;
			if (!response.IsError)
			{
			  topSerialNo = new SingleReadData(response).ValueText;
			}

			// Head type and head serials are read only for DeviceTypes.Sensor; otherwise they stay
			// empty.
			if (deviceType == DeviceTypes.Sensor)
			{
			  response = this.SingleReadCommandAsync(0, COMMAND_HEAD_TYPE).Result;
			  if (!response.IsError)
			  {
				headType = new SingleReadData(response).ValueText;
			  }
			}

			// ToArray runs the per-sensor queries inside the try, so an exception from any of them
			// turns the whole result into OfflineDescription.
			return new DeviceDescription(ampType, topRevision, topSerialNo, false, Enumerable.Range(0, task.Result.Value.Split(',').Length)
			  .Select(i =>
			{
			  if (deviceType == DeviceTypes.Sensor)
			  {
				// headSerialNo is shared across iterations, so a failed read keeps the previous
				// sensor's serial.
				response = this.SingleReadCommandAsync(i, COMMAND_HEAD_SERIAL).Result;
				if (!response.IsError)
				{
				  headSerialNo = new SingleReadData(response).ValueText;
				}
			  }

			  ErrorStatus err = this.GetErrorStatusAsync(i, CancellationToken.None, 5).Result;
			  return new SensorDescription(headType, headSerialNo, "000", err);
			})
			  .ToArray());
		  }
		  catch (Exception)
		  {
			return DeviceDescription.OfflineDescription;
		  }
		});
	  }

	}

	public override Boolean GetIsOpened()
	{
	  // Open means a client exists, it still holds a socket, and that socket reported connected as
	  // of its last operation.
	  return (this._client != null) && (this._client.Client != null) && this._client.Connected;
	}

	public override Task<Boolean> IsReadOnlyAsync()
	{
	  return TaskEx.FromResult(() => false);
	}

	public override Task<DeviceResponse> SingleReadCommandAsync(Int32 no, Int32 dataNo)
	{
	  // Example: emulator, sensor 0, data 0x21 sends "SR,00,006"; controller, sensor 0, data 0xc1
	  // (193) sends "SR,01,193".
	  return this.SendAndResponseAsync(String.Format("SR,{0:00},{1:000}", (no + this._offset), this.ConvertNo(dataNo)), response => response.Command == "SR");
	}

	public override Task<DeviceResponse> SingleWriteCommandAsync(Int32 no, Int32 dataNo, String value)
	{
	  // ConvertValue looks up the original data number in the mapping table, so it must run before
	  // dataNo is remapped.
	  value = this.ConvertValue(dataNo, value);
	  dataNo = this.ConvertNo(dataNo);

	  // R0chの調整値の変更時だけ特殊な送信を行う (0x84, already remapped in emulator mode)
	  if (dataNo == this.ConvertNo(0x84))
	  {
		// For data 0x84 (103 in emulation) the current value is read first; the converted number
		// passes ConvertNo again unchanged because 103 is not a table key. An equal value triggers
		// ResetCommand instead of a write.
		return this.SingleReadCommandAsync(no, dataNo)
		  .ContinueWithSync(task =>
		{
		  if (new SingleReadData(task.Result).ValueText == value)
		  {
			// 値が不変なら強制的にリセット
			return this.ResetCommand(no);
		  }

		  // 値が変化しているのならそのまま設定
		  return this.SendAndResponseAsync(String.Format("SW,{0:00},{1:000},{2}", (no + this._offset), dataNo, value), response => response.Command == "SW");
		});
	  }
	  return this.SendAndResponseAsync(String.Format("SW,{0:00},{1:000},{2}", (no + this._offset), dataNo, value), response => response.Command == "SW");
	}

	public override Task<DeviceResponse> SingleReadCommandWithRetryAsync(Int32 no, Int32 dataNo, Int32 timeoutSecconds = 5)
	{
	  return this.SingleReadCommandAsync(no, dataNo);
	}

	public override Task<DeviceResponse> SingleReadCommandWithRetryAsync(Int32 no, Int32 dataNo, CancellationToken token, Int32 timeoutSecconds = 5)
	{
	  return this.SingleReadCommandAsync(no, dataNo);
	}

	public override Task<DeviceResponse> SingleWriteCommandWithRetryAsync(Int32 no, Int32 dataNo, String value, Int32 timeoutSecconds = 5)
	{
	  return this.SingleWriteCommandAsync(no, dataNo, value);
	}

	public override Task<DeviceResponse> SingleWriteCommandWithRetryAsync(Int32 no, Int32 dataNo, String value, CancellationToken token, Int32 timeoutSecconds = 5)
	{
	  return this.SingleWriteCommandAsync(no, dataNo, value);
	}

	public override Task<DeviceResponse> AllWriteCommandAsync(Int32 dataNo, String value)
	{
	  // Sent without a sensor number, and neither dataNo nor value passes through ConvertNo or
	  // ConvertValue.
	  return this.SendAndResponseAsync(String.Format("AW,{0:000},{1}", dataNo, value), response => response.Command == "AW");
	}

	public override Task<DeviceResponse> InitialResetCommand(Int32 sensorNo)
	{
	  if (this._isEmulation)
	  {
		// The emulator is reset by writing 0 then 1 to 0x36, the second write starting after the
		// first completes; a controller takes one write of +000000001.
		return this.SingleWriteCommandAsync(sensorNo, 0x36, "0").ContinueWithSync(_ => this.SingleWriteCommandAsync(sensorNo, 0x36, "1"));
	  }
	  return this.SingleWriteCommandAsync(sensorNo, COMMAND_INITIAL_RESET, "+000000001");
	}

	public override Task<DeviceResponse> ResetCommand(Int32 sensorNo)
	{
	  if (this._isEmulation)
	  {
		// Same 0-then-1 sequence, on 0x35, for a normal reset.
		return this.SingleWriteCommandAsync(sensorNo, 0x35, "0").ContinueWithSync(_ => this.SingleWriteCommandAsync(sensorNo, 0x35, "1"));
	  }
	  return this.SingleWriteCommandAsync(sensorNo, COMMAND_RESET, "+000000001");
	}

	public override Task<DeviceResponse> PresetCommand(Int32 sensorNo)
	{
	  // Nothing is sent; an SW success reply is built locally, e.g. sensor 2 on a controller gives
	  // "SW,03,000,OK".
	  return TaskEx.FromResult(() => new DeviceResponse(String.Format("SW,{0:00},000,OK", (sensorNo + this._offset))));
	}

	public override Task<DeviceResponse> PresetResetCommand(Int32 sensorNo)
	{
	  return TaskEx.FromResult(() => new DeviceResponse(String.Format("SW,{0:00},000,OK", (sensorNo + this._offset))));
	}

	public override Task<DeviceResponse> ChangeLedStateCommand(LedValueType value)
	{
	  if (!this._isEmulation)
	  {
		// Only the emulator supports this; on a controller the call throws before any task is
		// created.
		throw new InvalidOperationException();
	  }

	  // The enum value is sent as two hex digits, e.g. 10 becomes "0A".
	  return this.SingleWriteCommandAsync(0, 0x3a, ((Int32)value).ToString("X2"));
	}

	public override Task<DeviceResponse> ChangeAmpLedStateCommand(AmpLedValueType value)
	{
	  if (this._isEmulation)
	  {
		return this.SingleWriteCommandAsync(0, 0x3b, ((Int32)value).ToString("X1"));
	  }
	  else
	  {
		// Sensor -1 plus offset 1 is sent as "00" with data 350; 0 sends +000000000 and any other
		// value +000000001.
		return this.SingleWriteCommandAsync(-1, 350, 0 == (Int32)value ? "+000000000" : "+000000001");
	  }
	}

	public override Task<ErrorStatus> GetErrorStatusAsync(Int32 sensorNo, CancellationToken token, Int32 timeoutSeconds = 5)
	{
	  return this.SingleReadCommandWithRetryAsync(sensorNo, COMMAND_ERROR_STATUS, token, timeoutSeconds)
		.ContinueWithSync(task =>
	  {
		SingleReadData data = new SingleReadData(task.Result);
		ErrorStatus status = ErrorStatus.Offline;
		Int32 value;
		// The status is the last five characters of the reply value read as an integer, e.g. a
		// value ending in "00003" gives status 3; non-numeric text leaves Offline.
		if (Int32.TryParse(data.ValueText.Substring(data.ValueText.Length - 5, 5), out value))
		{
		  status = (ErrorStatus)value;
		}

		return status;
	  });
	}

	#endregion Public Methods
	#region Private Methods

	/// <summary>
	/// Each completed read of up to 1024 bytes is handled and then the next read starts, so one
	/// read is pending at a time; an exception, null or empty result ends the loop by closing the
	/// connection.
	/// </summary>
	private void RecieveData()
	{
	  try
	  {
		this._stream.ReadAsync(1024)
		  .ContinueWithSync(task =>
		{
		  if (task.Exception != null || task.Result == null || task.Result.Length == 0)
		  {
			this.CloseAsync().Wait();
			return;
		  }

		  if (this.IsBinaryMode)
		  {
			this.OnRawDataRacieved(task.Result);
		  }
		  else
		  {
			// Text mode raises only the first CRLF-separated line of the chunk; later lines in it
			// are dropped, and a chunk of bare CRLFs raises nothing.
			String[] receivedData = Encoding.UTF8.GetString(task.Result).Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			if (0 < receivedData.Length)
			{
			  this.OnDeviceResponseRacieved(new DeviceResponse(receivedData[0]));
			}
		  }

		  this.RecieveData();
		});
	  }
	  catch (Exception)
	  {
		this.CloseAsync().Wait();
	  }
	}

	/// <summary>
	/// Table keys are replaced only in emulation mode, e.g. 0x84 becomes 103; other numbers, and
	/// every number on a controller, return unchanged.
	/// </summary>
	private Int32 ConvertNo(Int32 dataNo)
	{
	  if (this._isEmulation && DATA_NO_MAPPING_TABLE.ContainsKey(dataNo))
	  {
		return DATA_NO_MAPPING_TABLE[dataNo];
	  }

	  return dataNo;
	}

	/// <summary>
	/// Reformats the value to the width the emulator setting of the remapped number expects;
	/// unmapped numbers, controller mode and value types without a case return value unchanged.
	/// </summary>
	private String ConvertValue(Int32 dataNo, String value)
	{
	  if (this._isEmulation && DATA_NO_MAPPING_TABLE.ContainsKey(dataNo))
	  {
		Int32 targetDataNo = DATA_NO_MAPPING_TABLE[dataNo];
		DataValueSetting setting = EMULATOR_COORDINATOR.GetDataValueSetting(targetDataNo);
		switch (setting.DataValueType)
		{
		  case DataValueType.Text:
			// Text is space-padded or cut to exactly Length, e.g. with Length 4 "AB" gives "AB  "
			// and "ABCDEF" gives "ABCD".
			return value.PadRight(setting.Length, ' ').Substring(0, setting.Length);
		  case DataValueType.Numeric:
		  case DataValueType.Defined:
			{
			  // Numbers are zero-padded and only the last Length characters kept, e.g. with Length
			  // 3 "7" gives "007" and "1234" gives "234"; non-numeric text makes Int32.Parse
			  // throw.
			  Int32 number = Int32.Parse(value);
			  String temp = number.ToString(CultureInfo.InvariantCulture).PadLeft(setting.Length, '0');
			  return temp.Substring(temp.Length - setting.Length, setting.Length);
			}
		  case DataValueType.SensorValue:
			// Sensor values are decoded from stored form, divided by StoredValueScale and
			// re-encoded as the send string.
			return SensorValueCoordinator.Default.ToSensorSendString(SensorValueCoordinator.Default.FromSensorStoredValue(value) / SensorValueCoordinator.Default.StoredValueScale);
		}
	  }

	  return value;
	}

	#endregion Private Methods
  }
}
