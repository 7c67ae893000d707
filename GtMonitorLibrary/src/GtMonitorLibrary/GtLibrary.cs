/*
 * Connects amplifier units over USB, RS-232C or Ethernet through the shared SensorManager
 * singleton, and allows only one link type at a time. Each connect method checks the current type
 * under a lock, creates a sensor device, wraps it in a DLUnit and calls Connect; on failure it
 * destroys that device and throws a GtLibraryException. USB amplifiers are found by probing every
 * amplifier COM port with temporary devices that are destroyed again after their sensor ids are
 * read. RemoveSensor destroys a unit's device and clears the link type once no devices remain.
 */
using System;
using System.Linq;
using System.Net;
using Keyence.AS.GTMonitor.Common.Extensions;
using Keyence.AS.GTMonitor.Model.Sensor;
using Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication;
using Keyence.AS.GTMonitor.Model.Sensor.Types;
using Keyence.AS.GTMonitor.Model.Data;
using Keyence.AS.GTMonitor.Model.Common;

namespace GtMonitorLibrary
{
    public static class GtLibrary
    {
        /// <summary>
        /// Runs once, before any other member of the class is used, and writes two embedded
        /// libraries out to the file names given as the second argument.
        /// </summary>
        static GtLibrary()
        {
            ResourceExtractor.ExtractResourceToFile("GtMonitorLibrary.Resources.MeasurementLib.dll", "MeasurementLib.dll");
            ResourceExtractor.ExtractResourceToFile("GtMonitorLibrary.Resources.UsbUnitLib.dll", "UsbUnitLib.dll");
        }
        #region メンバ変数
        /// <summary>
        /// Link type in use; None means no unit is connected. It is set only after a successful
        /// Connect, so a failed first attempt leaves it at None.
        /// </summary>
        private static CommunicationType _communicationType = CommunicationType.None;
        /// <summary>
        /// Guards _communicationType and serialises the connect, probe and reset paths against each
        /// other.
        /// </summary>
        private static readonly object LOCK_OBJ = new object();
        #endregion
        #region global methods
        /// <summary>
        /// Returns the sensor ids of every amplifier found on the amplifier COM ports. It destroys
        /// all devices first, connects a temporary device per port, takes the ids, then destroys
        /// them all again, so no device is left afterwards.
        /// </summary>
        public static string[] GetUsbAmpIds()
        {
            lock (LOCK_OBJ)
            {
                // Stricter than the connect methods: any active link, USB included, is rejected,
                // because DestroyDeviceAll below would tear down connected units.
                if (_communicationType != CommunicationType.None)
                {
                    throw new GtLibraryException(ErrorType.ConnectionTypeError);
                }
                return SensorManager.Instance.DestroyDeviceAll()
                    .ContinueWithSync(task =>
                    {
                        return SerialPortEnumerator.GetAmpComPortNames()
                            .Select(CommunicationSettingFactory.Create)
                            .Select(SensorManager.Instance.CreateSensorDevice)
                            .Select(c => c.ConnectAsync(false))
                            .WhenAll();
                    }).ContinueWithSync(task =>
                    {
                        // The ids are copied to an array before the devices are destroyed, so the
                        // result does not depend on the manager's state after destruction.
                        var arr = SensorManager.Instance.SensorIds.ToArray();
                        SensorManager.Instance.DestroyDeviceAll().Wait();
                        return arr;
                    }).Result.ToArray();
            }
        }
        /// <summary>
        /// Accepts None or Usb, so several USB amplifiers can be connected one after another.
        /// </summary>
        public static IDLUnit ConnectUsbAmp(string serial)
        {
            lock (LOCK_OBJ)
            {
                if (_communicationType != CommunicationType.None && _communicationType != CommunicationType.Usb)
                {
                    throw new GtLibraryException(ErrorType.ConnectionTypeError);
                }
                // Null here means no free amplifier port reported this serial.
                var device = CreateDeviceFromSerialNo(serial);
                if (device == null)
                {
                    throw new GtLibraryException(ErrorType.ParameterError);
                }
                var deviceId = device.DeviceId;
                var dlUnit = new DLUnit(deviceId);
                try
                {
                    // Connect returns one status per unit; a single Offline entry fails the whole
                    // connection. Unlike the RS-232C and Ethernet paths, the unit count is not
                    // checked.
                    if (dlUnit.Connect().Any(c => c == ErrorStatus.Offline))
                    {
                        throw new GtLibraryException(ErrorType.ConnectionError);
                    }
                    _communicationType = CommunicationType.Usb;
                    return dlUnit;
                }
                catch (GtLibraryException)
                {
                    SensorManager.Instance.DestorySensorDevice(deviceId).Wait();
                    throw;
                }
                catch (Exception)
                {
                    SensorManager.Instance.DestorySensorDevice(deviceId).Wait();
                    throw new GtLibraryException(ErrorType.ConnectionError);
                }
            }
        }

        /// <summary>
        /// The units argument is the number of units expected to answer on this link.
        /// </summary>
        public static IDLUnit ConnectRs232C(string comPort, int units, BaudRateType baudRate, ParityType parity, DataBitsType dataBits)
        {
            lock (LOCK_OBJ)
            {
                if (_communicationType != CommunicationType.None && _communicationType != CommunicationType.Rs232C)
                {
                    throw new GtLibraryException(ErrorType.ConnectionTypeError);
                }
                // The public enums are cast by numeric value to the model's enums of the same
                // names, so both sets must keep matching values.
                var device = SensorManager.Instance.CreateSensorDevice(CommunicationSettingFactory.Create("GT2-DLSerial", comPort, (Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication.BaudRateType)baudRate, (Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication.ParityType)parity, (Keyence.AS.GTMonitor.Model.Sensor.EndPoint.Communication.DataBitsType)dataBits));
                device.SetSensorLibrary(new UsbSensorLibrary());
                var deviceId = device.DeviceId;
                var dlUnit = new DLUnit(deviceId);
                try
                {
                    var error = dlUnit.Connect();
                    if (error.Any(c => c == ErrorStatus.Offline))
                    {
                        throw new GtLibraryException(ErrorType.ConnectionError);
                    }
                    // Example: with units = 3 and only two statuses returned, the call fails with
                    // UnitNumberError and the device is destroyed.
                    if (error.Length != units)
                    {
                        throw new GtLibraryException(ErrorType.UnitNumberError);
                    }
                    _communicationType = CommunicationType.Rs232C;
                    return dlUnit;
                }
                catch (GtLibraryException)
                {
                    SensorManager.Instance.DestorySensorDevice(deviceId).Wait();
                    throw;
                }
                catch (Exception)
                {
                    SensorManager.Instance.DestorySensorDevice(deviceId).Wait();
                    throw new GtLibraryException(ErrorType.ConnectionError);
                }
            }
        }

        public static IDLUnit ConnectEther(string ip, int port, int units)
        {
            lock (LOCK_OBJ)
            {
                if (_communicationType != CommunicationType.None && _communicationType != CommunicationType.Ethernet)
                {
                    throw new GtLibraryException(ErrorType.ConnectionTypeError);
                }
                // IPAddress.Parse runs before the try block, so a malformed address throws
                // FormatException directly rather than a GtLibraryException.
                var device = SensorManager.Instance.CreateSensorDevice(CommunicationSettingFactory.Create("GT2-DLEther", new IPEndPoint(IPAddress.Parse(ip), port)));
                device.SetSensorLibrary(new UsbSensorLibrary());
                var deviceId = device.DeviceId;
                var dlUnit = new DLUnit(deviceId);
                try
                {
                    var error = dlUnit.Connect();
                    if (error.Any(c => c == ErrorStatus.Offline))
                    {
                        throw new GtLibraryException(ErrorType.ConnectionError);
                    }
                    if (error.Length != units)
                    {
                        throw new GtLibraryException(ErrorType.UnitNumberError);
                    }
                    _communicationType = CommunicationType.Ethernet;
                    return dlUnit;
                }
                catch (GtLibraryException)
                {
                    SensorManager.Instance.DestorySensorDevice(deviceId).Wait();
                    throw;
                }
                catch (Exception)
                {
                    SensorManager.Instance.DestorySensorDevice(deviceId).Wait();
                    throw new GtLibraryException(ErrorType.ConnectionError);
                }
            }
        }
        #endregion
        #region local methods
        /// <summary>
        /// Finds which amplifier port carries the given serial by probing, then returns a fresh
        /// device for that port, or null when none matches.
        /// </summary>
        private static SensorDevice CreateDeviceFromSerialNo(string serial)
        {
            // Device ids are compared with port names, so ports already held by connected devices
            // are not opened again for probing.
            var connectedDevices = SensorManager.Instance.SensorDevices.Select(c => c.DeviceId).ToArray();
            var tempDevices = SerialPortEnumerator.GetAmpComPortNames()
                .Where(c => !connectedDevices.Contains<string>(c))
                .Select(CommunicationSettingFactory.Create)
                .Select(SensorManager.Instance.CreateSensorDevice).ToArray();
            // Written inside the continuation below; it stays empty when no probe matches.
            var deviceId = string.Empty;
            tempDevices
                .Select(c => c.ConnectAsync(false))
                .WhenAll()
                .ContinueWithSync(task =>
                {
                    // SingleOrDefault throws if more than one port reports the same serial.
                    var device = tempDevices.SingleOrDefault(c => c.SensorIds.Contains(serial));
                    if (device != null)
                    {
                        deviceId = device.DeviceId;
                    }
                }).ContinueWithSync(task =>
                {
                    // All temporary devices are destroyed after the lookup, whether or not a match
                    // was found, so the port is free for the final device.
                    tempDevices.Select(c => SensorManager.Instance.DestorySensorDevice(c.DeviceId)).WhenAll().Wait();
                }).Wait();
            if (string.IsNullOrEmpty(deviceId))
            {
                return null;
            }
            // A new device is created from the matched id, separate from the destroyed probing
            // device, and given the sensor library before being returned.
            var sensorDevice = SensorManager.Instance.CreateSensorDevice(CommunicationSettingFactory.Create(deviceId));
            sensorDevice.SetSensorLibrary(new UsbSensorLibrary());
            return sensorDevice;
        }

        /// <summary>
        /// The type is reset to None only when the last device is gone. The reset runs in a
        /// continuation that is not awaited; it takes LOCK_OBJ so that it cannot undo the type of a
        /// unit being connected meanwhile.
        /// </summary>
        internal static void RemoveSensor(DLUnit unit)
        {
            // The caller returns without waiting for the device to be destroyed.
            SensorManager.Instance.DestorySensorDevice(unit.Device.DeviceId)
                .ContinueWithSync(task =>
                {
                    lock (LOCK_OBJ)
                    {
                        if (SensorManager.Instance.SensorDevices.Count() == 0)
                        {
                            _communicationType = CommunicationType.None;
                        }
                    }
                });
        }
        #endregion
    }
}
