/*
 * Wraps a device endpoint built from a communication setting and exposes connection,
 * initialization, status queries, LED commands and firmware transfer as tasks. ConnectAsync opens
 * the endpoint and runs one of two initializers, which store Description. It then subscribes to
 * endpoint responses and raises ConnectedChanged. Responses reach ResponseRecieved only while
 * _inilialized is true. Endpoint exchanges go through CriticalSection on a single-slot semaphore.
 * IsReadOnlyAsync and GetErrorStatusAsync write into Description, so a connect must have finished
 * first.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Keyence.AS.GTMonitor.Common;
using Keyence.AS.GTMonitor.Common.Extensions;
using Keyence.AS.GTMonitor.Common.Helper;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.EndPoint;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor;

public abstract class DeviceBase : IDisposable
{
	/// <summary>
	/// Lets a second Dispose call skip cleanup.
	/// </summary>
	private bool _disposed = false;

	/// <summary>
	/// Supports recursion. ConnectAsync, DisconnectAsync, Send and IsReadOnlyAsync each run inside
	/// its ReadLockSection.
	/// </summary>
	private readonly ReaderWriterLockSlim _lockSlim;

	/// <summary>
	/// Initial and maximum count are both 1; every CriticalSection call shares it.
	/// </summary>
	private readonly SemaphoreSlim _semaphoreSlim;

	/// <summary>
	/// Cleared at the start of ConnectAsync and set once initialization ends, whether it succeeded
	/// or failed. It gates the forwarding of endpoint responses.
	/// </summary>
	private bool _inilialized = false;

	/// <summary>
	/// Recomputed from the subclass override on every read.
	/// </summary>
	public DeviceTypes DeviceType => GetDeviceType();

	protected DeviceEndPointBase EndPoint { get; private set; }

	public ICommunicationSetting Setting => EndPoint.Setting;

	/// <summary>
	/// Read live from EndPoint, so it follows the endpoint's current state.
	/// </summary>
	public bool IsConnected => EndPoint.IsOpened;

	public DeviceDescription Description { get; private set; }

	public string DeviceId => Setting.Id;

	/// <summary>
	/// Starts with an empty delegate, so raising it needs no null check even with no subscribers.
	/// </summary>
	public event EventHandler<DeviceResponseEventArgs> ResponseRecieved = delegate{};

	public event EventHandler<ConnectedChangedEventArgs> ConnectedChanged = delegate{};

	public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred = delegate{};

	/// <summary>
	/// EndPoint is assigned only here and has a private setter, so one endpoint serves the whole
	/// lifetime.
	/// </summary>
	protected DeviceBase(ICommunicationSetting setting)
	{
		_lockSlim = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		EndPoint = DeviceEndPointFactory.Create(setting);
		_semaphoreSlim = new SemaphoreSlim(1, 1);
	}

	/// <summary>
	/// Passes false so the finalizer leaves the locks and the connection untouched.
	/// </summary>
	~DeviceBase()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// The disposing path blocks on DisconnectAsync before disposing the locks, because
	/// disconnecting still uses _lockSlim.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!_disposed)
		{
			if (disposing)
			{
				DisconnectAsync().Wait();
				_lockSlim.Dispose();
				_semaphoreSlim.Dispose();
			}
			_disposed = true;
		}
	}

	public abstract Task<DeviceResponse[]> InitialResetDevice();

	public abstract Task<DeviceResponse[]> ResetDevice();

	protected abstract DeviceTypes GetDeviceType();

	/// <summary>
	/// needResetCheck selects the initializer. The result holds one ErrorStatus per sensor; for
	/// example, two sensors give two entries. If initialization faulted, the result is the single
	/// entry Offline and no handler is attached.
	/// </summary>
	public Task<ErrorStatus[]> ConnectAsync(bool needResetCheck = false)
	{
		// Responses are dropped by EndPoint_DeviceResponseRecieved until the initialization continuation sets
		// this flag again.
		_inilialized = false;
		LoggerManager.Logger.LogDebug("[DeviceBase]ConnectAsync()[{0}]", DeviceId);
		// OpenAsync's bool result is discarded; the chosen initializer runs next.
		return _lockSlim.ReadLockSection(() => EndPoint.OpenAsync().ContinueWithSync((Task<bool> _) => needResetCheck ? InitializeWithResetCheckAsync() : InitializeAsync())
			.ContinueWithSync(delegate(Task<DeviceDescription> task)
			{
				_inilialized = true;
				if (task.Exception != null)
				{
					return new[] { ErrorStatus.Offline };
				}
				// The handler is attached only after a successful initialization. DisconnectAsync
				// detaches it before closing; a connection that dropped on its own still has it, so
				// it is detached first and never attached twice.
				EndPoint.DeviceResponseRecieved -= EndPoint_DeviceResponseRecieved;
				EndPoint.DeviceResponseRecieved += EndPoint_DeviceResponseRecieved;
				// Reports IsConnected as EndPoint states it at this moment.
				this.ConnectedChanged(this, new ConnectedChangedEventArgs(DeviceId, IsConnected));
				return (from c in task.Result.SensorDescriptions
					select c.ErrorStatus).ToArray();
			}));
	}

	/// <summary>
	/// When not connected, returns a completed false without taking the lock or raising
	/// ConnectedChanged.
	/// </summary>
	public Task<bool> DisconnectAsync()
	{
		if (!IsConnected)
		{
			return TaskEx.FromResult(() => false);
		}
		return _lockSlim.ReadLockSection(delegate
		{
			LoggerManager.Logger.LogDebug("[DeviceBase]DisconnectAsync()[{0}]", DeviceId);
			// Detached before closing, so responses arriving during close are not forwarded.
			EndPoint.DeviceResponseRecieved -= EndPoint_DeviceResponseRecieved;
			return EndPoint.CloseAsync().ContinueWithSync((Task<bool> _) => {
				this.ConnectedChanged(this, new ConnectedChangedEventArgs(DeviceId, IsConnected));
				// Returns IsConnected after the close, so false means the endpoint reports closed.
				return IsConnected;
			});
		});
	}

	/// <summary>
	/// Rethrows an endpoint failure so ConnectAsync sees a faulted task. On success, Description is
	/// replaced.
	/// </summary>
	protected virtual Task<DeviceDescription> InitializeWithResetCheckAsync()
	{
		return CriticalSection(() => EndPoint.InitializeWithResetCheckAsync(GetDeviceType())).ContinueWithSync(delegate(Task<DeviceDescription> task)
		{
			if (task.Exception != null)
			{
				throw task.Exception;
			}
			Description = task.Result;
			return Description;
		});
	}

	protected virtual Task<DeviceDescription> InitializeAsync()
	{
		return CriticalSection(() => EndPoint.InitializeAsync(GetDeviceType())).ContinueWithSync(delegate(Task<DeviceDescription> task)
		{
			if (task.Exception != null)
			{
				throw task.Exception;
			}
			Description = task.Result;
			return Description;
		});
	}

	/// <summary>
	/// Uses only the read lock, not the semaphore, so it does not wait for a running
	/// CriticalSection call.
	/// </summary>
	public void Send(string data)
	{
		_lockSlim.ReadLockSection(delegate
		{
			EndPoint.Send(data);
		});
	}

	public Task<bool> IsReadOnlyAsync()
	{
		// Writes the endpoint's answer into Description.IsReadOnly and returns that value.
		return _lockSlim.ReadLockSection(() => CriticalSection(() => EndPoint.IsReadOnlyAsync()).ContinueWithSync((Task<bool> task) => Description.IsReadOnly = task.Result));
	}

	protected Task CriticalSection(Func<Task> func)
	{
		return _semaphoreSlim.CriticalSection(func);
	}

	protected Task<TResult> CriticalSection<TResult>(Func<Task<TResult>> func)
	{
		return _semaphoreSlim.CriticalSection(func);
	}

	public virtual Task<ErrorStatus> GetErrorStatusAsync(int sensorNo, CancellationToken token, int timeoutSeconds = 5)
	{
		return CriticalSection(() => EndPoint.GetErrorStatusAsync(sensorNo, token, timeoutSeconds)).ContinueWithSync(delegate(Task<ErrorStatus> task)
		{
			// sensorNo indexes SensorDescriptions, so it must be from 0 to count minus 1. If the
			// endpoint task faulted, reading Result rethrows here.
			Description.SensorDescriptions[sensorNo].ErrorStatus = task.Result;
			// Any status other than None raises ErrorOccurred.
			if (task.Result != ErrorStatus.None)
			{
				OnErrorOccurred(new ErrorOccurredEventArgs());
			}
			return task.Result;
		});
	}

	public Task<DeviceResponse> ChangeLedState(LedValueType value)
	{
		return CriticalSection(() => EndPoint.ChangeLedStateCommand(value));
	}

	public Task<DeviceResponse> ChangeAmpLedState(AmpLedValueType value)
	{
		return CriticalSection(() => EndPoint.ChangeAmpLedStateCommand(value));
	}

	private void EndPoint_DeviceResponseRecieved(object sender, DeviceResponseEventArgs e)
	{
		if (_inilialized)
		{
			OnResponseRecieved(new DeviceResponseEventArgs(e.Response));
		}
	}

	protected virtual void OnResponseRecieved(DeviceResponseEventArgs e)
	{
		this.ResponseRecieved(this, e);
	}

	protected virtual void OnErrorOccurred(ErrorOccurredEventArgs e)
	{
		this.ErrorOccurred(this, e);
	}

	/// <summary>
	/// The firmware calls bypass both the lock and the semaphore.
	/// </summary>
	public Task<bool> ToFirmwareUpdateMode()
	{
		return EndPoint.ToFirmwareUpdateMode();
	}

	public Task<bool> SendFirmwareFile(byte[] data, IProgress<int> progress)
	{
		return EndPoint.SendFirmwareFile(data, progress);
	}

	public Task<byte[]> ReciveFirmwareFile(IProgress<int> progress)
	{
		return EndPoint.ReciveFirmwareFile(progress);
	}
}
