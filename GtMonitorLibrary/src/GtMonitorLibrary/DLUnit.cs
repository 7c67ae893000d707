/*
 * Wraps one sensor amplifier, found by its device ID in the SensorManager singleton, as a blocking
 * API: each public method waits on the device's asynchronous commands with Result or Wait. Every
 * public method except Disconnect first throws ConnectionError once the unit is disposed. Most
 * failures are turned into GtLibraryException with ConnectionError, while GtLibraryException
 * values raised inside a try block are rethrown unchanged. Connect must run before the
 * sampling-period methods, because only Connect creates _coordinator. The dynamic-read methods
 * work only over USB and use fixed data numbers on sensor 0. SetDynamicReadParameter stores the
 * buffer size that GetDynamicReads checks its arguments against.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Keyence.AS.GTMonitor.Model.Data;
using Keyence.AS.GTMonitor.Model.Sensor;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.Types;
using Keyence.AS.GTMonitor.Common.Extensions;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
using System.Globalization;

namespace GtMonitorLibrary
{
	/// <summary>
	/// レーザ測定機アンプのクラスです。
	/// </summary>
	internal class DLUnit : IDLUnit, IDisposable
	{
		/// <summary>
		/// Key used by Device to find this unit's entry in the sensor manager.
		/// </summary>
		private readonly string _deviceId;
		private bool _disposed = false;
		/// <summary>
		/// Created only by Connect when the device was not yet connected, and null until then.
		/// </summary>
		private ValueCoordinator _coordinator;
		/// <summary>
		/// Buffer size from the last SetDynamicReadParameter call. While it is still 0,
		/// GetDynamicReads accepts only startIndex 0 with count 0.
		/// </summary>
		private int _readsSize;

		internal SensorDevice Device
		{
			// The device is looked up again on every access. First throws if no device has this
			// ID.
			get { return SensorManager.Instance.SensorDevices.First(c => c.DeviceId == _deviceId); }
		}

		/// <summary>
		/// DLUnitクラスのインスタンスを初期化します
		/// </summary>
		/// <param name="deviceId">接続するアンプのデバイスID</param>
		public DLUnit(string deviceId)
		{
			_deviceId = deviceId;
		}

		~DLUnit()
		{
			// On the finalizer path the unit is only marked disposed and is not removed from
			// GtLibrary.
			Dispose(false);
		}

		/// <summary>
		/// リソースを解放します
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// リソースを解放します
		/// </summary>
		/// <param name="disposing">Dispose() による呼出しなら true。</param>
		public virtual void Dispose(bool disposing)
		{
			// A second Dispose call does nothing.
			if (_disposed) return;
			if (disposing)
			{
				// The unit is removed from the library only when disposed explicitly.
				GtLibrary.RemoveSensor(this);
			}
			_disposed = true;
		}

		/// <summary>
		/// When not connected, this blocks on ConnectAsync(false), builds the coordinator from the
		/// first sensor type and returns the connect result. When already connected, it returns
		/// each sensor's current error status and leaves _coordinator unchanged.
		/// </summary>
		internal ErrorStatus[] Connect()
		{
			var device = Device;
			if (!device.IsConnected)
			{
				return device.ConnectAsync(false)
							 .ContinueWith(task =>
							 {
								 _coordinator = ValueCoordinatorFactory.Create(device.SensorTypes[0]);
								 return task.Result;
							 })
							 .Result;
			}
			return device.Description.SensorDescriptions
						 .Select(c => c.ErrorStatus)
						 .ToArray();
		}

		/// <summary>
		/// アンプとの接続を解除します
		/// </summary>
		public void Disconnect()
		{
			Dispose();
		}

		/// <summary>
		/// USB-IDを取得します
		/// </summary>
		/// <returns></returns>
		public string GetUsbId()
		{
			if (_disposed) throw new GtLibraryException(ErrorType.ConnectionError);
			return Device.SensorIds[0];
		}

		/// <summary>
		/// 測定値を取得します
		/// </summary>
		/// <returns></returns>
		public int[] GetRawValues()
		{
			if (_disposed) throw new GtLibraryException(ErrorType.ConnectionError);
			// Blocks until the read completes and returns the FixedValue of each output value, in
			// the device's order.
			return Device.ReadOutputValueAsync(CancellationToken.None)
						 .ContinueWithSync(task =>
						 {
							 return task.Result.Select(c => c.FixedValue).ToArray();
						 })
						 .Result;
		}


		/// <summary>
		/// サンプリング周期を取得します(即応型以外のレーザ測定機アンプでのみ使用可)
		/// </summary>
		/// <returns></returns>
		public SamplingPeriod GetSamplingPeriod(int sensorNo)
		{
			if (_disposed) throw new GtLibraryException(ErrorType.ConnectionError);
			try
			{
				// Reads data number DataNoResponseTime for sensorNo and parses its text as a
				// SamplingPeriod name or number. Any failure, including a parse error or a null
				// _coordinator, becomes ConnectionError.
				return (SamplingPeriod)Enum.Parse(typeof(SamplingPeriod), (new SingleReadData(Device.SingleReadCommandAsync(sensorNo, _coordinator.DataNoResponseTime).Result)).ValueText);
			}
			catch (Exception)
			{
				throw new GtLibraryException(ErrorType.ConnectionError);
			}
		}


		/// <summary>
		/// サンプリング周期を設定します（即応型以外のレーザ測定機アンプでのみ使用可）
		/// </summary>
		/// <param name="sensorNo">センサ番号（通常は1）</param>
		/// <param name="samplingPeriod">設定するサンプリング周期</param>
		public void SetSamplingPeriod(int sensorNo, SamplingPeriod samplingPeriod)
		{
			if (_disposed) throw new GtLibraryException(ErrorType.ConnectionError);
			try
			{
				//他ソフトとの同時使用チェック
				var writeCheck = Device.IsReadOnlyAsync();
				writeCheck.Wait();
				// A read-only device, described by the comment above as in use by other software,
				// raises ReadSwitch before anything is written.
				if (writeCheck.Result) throw new GtLibraryException(ErrorType.ReadSwitch);

				var setting = _coordinator.GetDataValueSetting(_coordinator.DataNoResponseTime);
				// The candidate is chosen by the enum's integer value: value 2 picks the third
				// candidate, and that candidate's Key is written. An out-of-range value makes
				// ElementAt throw, which becomes ConnectionError.
				var selectedItem = setting.CandidateValues
										  .ElementAt((int)samplingPeriod);
				var setValue = selectedItem.Key;

				var res = Device.SingleWriteCommandAsync(sensorNo, _coordinator.DataNoResponseTime, value: setValue);
				// An error reply from the device is reported as ParameterError rather than
				// ConnectionError.
				if (res.Result.IsError) throw new GtLibraryException(ErrorType.ParameterError);
			}
			catch (GtLibraryException gtEx)
			{
				// The rethrow stops ReadSwitch and ParameterError from being replaced by the
				// ConnectionError handler below.
				throw;
			}
			catch (Exception ex)
			{
				throw new GtLibraryException(ErrorType.ConnectionError);
			}
		}


		/// <summary>
		/// 初期リセットを行います
		/// </summary>
		public void InitialReset()
		{
			if (_disposed) throw new GtLibraryException(ErrorType.ConnectionError);
			try
			{
				//他ソフトとの同時使用チェック
				var writeCheck = Device.IsReadOnlyAsync();
				writeCheck.Wait();
				if (writeCheck.Result) throw new GtLibraryException(ErrorType.ReadSwitch);

				Device.InitialResetDevice().Wait();
			}
			catch (GtLibraryException gtEx)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new GtLibraryException(ErrorType.ConnectionError);
			}
		}

		/// <summary>
		/// 測定物決定回数を取得します
		/// </summary>
		/// <param name="dueTime">測定時間［mS］</param>
		/// <returns>測定物決定回数</returns>
		public int RunTimeReading(int dueTime)
		{
			if (_disposed) throw new GtLibraryException(ErrorType.ConnectionError);

			// Counts how many complete output reads fit into dueTime milliseconds. A background
			// loop reads until the token is cancelled, and a timer cancels the token after the
			// delay. For example, with dueTime 1000 and reads of about 10 ms, the result is about
			// 100.
			CancellationTokenSource cts = new CancellationTokenSource();
			CancellationToken token = cts.Token;
			var task = TaskEx.Run(() =>
			{
				int count = 0;
				while (!token.IsCancellationRequested)
				{
					// The read itself is not cancellable, so a read already in progress at
					// cancellation still finishes and is counted.
					Device.ReadOutputValueAsync(CancellationToken.None).Wait();
					count++;
				}
				return count;

			}, token, TaskCreationOptions.None);
			TaskEx.Delay(TimeSpan.FromMilliseconds(dueTime))
				  .ContinueWithSync(_ =>
				  {
					  cts.Cancel();
				  })
				  .Wait();
			// Waits for the loop to notice the cancellation and return its count.
			return task.Result;
		}

		#region ダイナミックリード

		/// <summary>
		/// リードを開始した時点のアドレスを返します
		/// </summary>
		/// <returns></returns>
		public int GetDynamicReadBufferingAddress()
		{
			if (_disposed) throw new GtLibraryException(ErrorType.ConnectionError);

			var device = Device;
			if (device.Setting.Type != CommunicationType.Usb) throw new GtLibraryException(ErrorType.ConnectionTypeError);

			try
			{
				// Data number 302 of sensor 0 is parsed as an integer address.
				var result = device.SingleReadCommandAsync(0, 302);
				return Int32.Parse((new SingleReadData(result.Result)).ValueText);
			}
			catch (Exception e)
			{
				throw new GtLibraryException(ErrorType.ConnectionError);
			}
		}

		/// <summary>
		/// ダイナミックリードのパラメータを設定します
		/// </summary>
		/// <param name="isOnshot">測定タイミング</param>
		/// <param name="bufferSize">測定データを格納するバッファのアドレス数</param>
		/// <param name="interval">測定データを格納する間隔</param>
		public void SetDynamicReadParameter(bool isOnshot, int bufferSize, int interval)
		{
			if (_disposed) throw new GtLibraryException(ErrorType.ConnectionError);

			var device = Device;

			if (device.Setting.Type != CommunicationType.Usb) throw new GtLibraryException(ErrorType.ConnectionTypeError);

			// Allowed ranges are 0 to 3600 inclusive for bufferSize and 1 to 10 inclusive for
			// interval.
			if (bufferSize < 0 || 3600 < bufferSize) throw new GtLibraryException(ErrorType.ParameterError);
			if (interval < 1 || 10 < interval) throw new GtLibraryException(ErrorType.ParameterError);


			try
			{
				// The size is stored before any write, so it keeps the new value even if a later
				// write fails.
				_readsSize = bufferSize;

				// Writes are made in this order: interval to 305 as two digits (5 becomes "05"),
				// buffer size to 303 as four digits (360 becomes "0360"), then the flag to 304.
				// The sequence stops at the first error reply.
				var intervalResult = device.SingleWriteCommandAsync(0, 305, value: interval.ToString("00"));
				if (intervalResult.Result.IsError) throw new GtLibraryException(ErrorType.ParameterError);

				var bufferSizeResult = device.SingleWriteCommandAsync(0, 303, value: bufferSize.ToString("0000"));
				if (bufferSizeResult.Result.IsError) throw new GtLibraryException(ErrorType.ParameterError);

				var val = (isOnshot ? "1" : "0");
				var oneShotResult = device.SingleWriteCommandAsync(0, 304, value: val);
				if (oneShotResult.Result.IsError) throw new GtLibraryException(ErrorType.ParameterError);
			}
			catch (GtLibraryException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new GtLibraryException(ErrorType.ConnectionError);
			}
		}

		/// <summary>
		/// 動的リードをリセットします
		/// </summary>
		public void ResetDynamicReads()
		{
			if (_disposed) throw new GtLibraryException(ErrorType.ConnectionError);

			var device = Device;
			if (device.Setting.Type != CommunicationType.Usb) throw new GtLibraryException(ErrorType.ConnectionTypeError);

			try
			{
				// Writes "1" to data number 53 of sensor 0.
				var res = device.SingleWriteCommandAsync(0, 53, value: "1");
				if (res.Result.IsError) throw new GtLibraryException(ErrorType.ParameterError);
			}
			catch (GtLibraryException)
			{
				throw;
			}
			catch (Exception)
			{
				throw new GtLibraryException(ErrorType.ConnectionError);
			}
		}

		/// <summary>
		/// 動的リードの測定値を取得します。
		/// </summary>
		/// <param name="startIndex">取得開始アドレス</param>
		/// <param name="count">取得数（5の倍数）</param>
		/// <returns></returns>
		public int[] GetDynamicReads(int startIndex, int count)
		{
			if (_disposed) throw new GtLibraryException(ErrorType.ConnectionError);

			var device = Device;

			if (device.Setting.Type != CommunicationType.Usb) throw new GtLibraryException(ErrorType.ConnectionTypeError);

			// Requires startIndex between 0 and _readsSize, count no larger than _readsSize, and
			// count a multiple of 5. A count of 0 passes and gives an empty array.
			if (startIndex < 0
				|| _readsSize < startIndex
				|| _readsSize < count
				|| (count % 5) != 0) throw new GtLibraryException(ErrorType.ParameterError);


			try
			{
				// One block is fetched per 5 values, and only the element index i is used. For
				// example, startIndex 10 with count 15 writes "0010", "0015" and "0020" to 301,
				// each followed by a read of 300.
				var range = Enumerable.Range(startIndex, count / 5);

				var results = range.SelectMany((_, i) =>
				{
					var res = device.SingleWriteCommandAsync(0, 301, (startIndex + (i * 5)).ToString("0000"))
									.ContinueWithSync(task =>
									{
										var values = device.SingleReadCommandAsync(0, 300);
										return ParseValues((new SingleReadData(values.Result)).ValueText);
									});
					return res.Result;
				});

				// ToArray runs the lazy SelectMany, so the device commands execute here inside the
				// try block and their failures become ConnectionError.
				return results.ToArray();
			}
			catch (Exception ex)
			{
				throw new GtLibraryException(ErrorType.ConnectionError);
			}
		}

		/// <summary>
		/// Splits on commas, parses each part as an invariant-culture float and scales it by 10000
		/// with rounding: "1.2345" becomes 12345 and "-0.5" becomes -5000.
		/// </summary>
		private int[] ParseValues(string value)
		{
			var subValues = value.Split(',');
			return subValues.Select(s => float.Parse(s, CultureInfo.InvariantCulture))
							.Select(c => (int)Math.Round(c * 10000))
							.ToArray();
		}

		/// <summary>
		/// 動的リードの測定値の最大値を取得します
		/// </summary>
		/// <returns>出力値最大値</returns>
		public int GetDynamicReadPeakValue()
		{
			if (_disposed) throw new GtLibraryException(ErrorType.ConnectionError);

			var device = Device;
			if (device.Setting.Type != CommunicationType.Usb) throw new GtLibraryException(ErrorType.ConnectionTypeError);

			try
			{
				var result = device.SingleReadCommandAsync(0, 306);
				// Uses the same ×10000 scaling as ParseValues, applied to data number 306.
				return (int)Math.Round(float.Parse((new SingleReadData(result.Result)).ValueText, CultureInfo.InvariantCulture) * 10000);
			}
			catch (Exception)
			{
				throw new GtLibraryException(ErrorType.ConnectionError);
			}
		}

		/// <summary>
		/// 動的リードの測定値の最小値を取得します  
		/// </summary>
		/// <returns></returns>
		public int GetDynamicReadBottomValue()
		{
			if (_disposed) throw new GtLibraryException(ErrorType.ConnectionError);

			var device = Device;
			if (device.Setting.Type != CommunicationType.Usb) throw new GtLibraryException(ErrorType.ConnectionTypeError);

			try
			{
				var result = device.SingleReadCommandAsync(0, 307);
				// Uses the same ×10000 scaling, applied to data number 307.
				return (int)Math.Round(float.Parse((new SingleReadData(result.Result)).ValueText, CultureInfo.InvariantCulture) * 10000);
			}
			catch (Exception)
			{
				throw new GtLibraryException(ErrorType.ConnectionError);
			}
		}

		#endregion
	}
}
