using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Keyence.AS.GTMonitor.Common.Extensions;
using Keyence.AS.GTMonitor.Model.Common;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Sensor
{
    /// <summary>
    /// Creates, lists and destroys the sensor devices of the process, by device ID.
    /// </summary>
    public class SensorManager
    {
        private static readonly SensorManager INSTANCE = new SensorManager();
        private readonly List<SensorDevice> _devices = new List<SensorDevice>();

        public static SensorManager Instance { get { return INSTANCE; } }

        /// <summary>0 = mm, 1 = inch: the unit type of UnitManager.</summary>
        public int UnitType { get { return UnitManager.Instance.UnitType; } }

        public IEnumerable<SensorDevice> SensorDevices
        {
            get { lock (_devices) return _devices.ToArray(); }
        }

        /// <summary>
        /// The sensor IDs of the registered devices that connected, in registration order: a device
        /// whose port is closed or that answered with the offline description has none.
        /// </summary>
        public IEnumerable<string> SensorIds
        {
            get
            {
                return SensorDevices.Where(c => c.IsConnected && c.Description != null
                        && c.Description.SensorDescriptions.All(s => s.ErrorStatus != ErrorStatus.Offline))
                    .SelectMany(c => c.SensorIds);
            }
        }

        public SensorDevice CreateSensorDevice(ICommunicationSetting setting)
        {
            var device = new SensorDevice(setting);
            lock (_devices) _devices.Add(device);
            return device;
        }

        /// <summary>Unregisters the device, then disconnects and disposes of it.</summary>
        public Task DestorySensorDevice(string deviceId)
        {
            SensorDevice device;
            lock (_devices)
            {
                device = _devices.FirstOrDefault(c => c.DeviceId == deviceId);
                if (device == null) return TaskEx.FromResult(() => false);
                _devices.Remove(device);
            }
            return device.DisconnectAsync().ContinueWithSync(task => device.Dispose());
        }

        public Task DestroyDeviceAll()
        {
            return SensorDevices.Select(c => DestorySensorDevice(c.DeviceId)).ToArray().WhenAll();
        }
    }
}
