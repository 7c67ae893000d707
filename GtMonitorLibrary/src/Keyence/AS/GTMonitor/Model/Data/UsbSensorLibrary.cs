/*
 * Implements the sensor library over measurement modules, one per sensor in the device
 * description, and moves settings between string stores and module properties. Initialize must run
 * first: it creates the modules, builds the value coordinator from the amplifier type and writes
 * the type's defaults into each module. Reads copy module values through a TypedSensorData and
 * then keep only the requested data numbers. Writes go the other way and return the entries the
 * coordinator marks as sensor-supported. Preset, reset and threshold calculation run on the module
 * chosen by sensor number.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Keyence.AS.GTMonitor.Model.Common;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.Types;
using Keyence.AS.GTMonitor.Common.Extensions;
using MeasurementLib;

namespace Keyence.AS.GTMonitor.Model.Data
{
    public class UsbSensorLibrary : ISensorLibrary
    {
        /// <summary>
        /// Indexed by sensor number. It is empty until Initialize runs, so any lookup before then
        /// throws IndexOutOfRangeException.
        /// </summary>
        private MeasurementModule[] _measurementModules;
        private DeviceDescription _description;
        private SensorValueCoordinator _sensorValueCoordinator;
        /// <summary>
        /// Built from the amplifier type in Initialize and used for the data numbers in reads and
        /// threshold results.
        /// </summary>
        private ValueCoordinator _valueCoodinator;

        public SensorValueCoordinator SensorValueCoordinator { get { return _sensorValueCoordinator; } }

        public ValueCoordinator ValueCoordinator { get { return _valueCoodinator; } }

        public UsbSensorLibrary()
        {
            _measurementModules = new MeasurementModule[0];
        }

        public void Initialize(DeviceDescription description)
        {
            this._description = description;
            // One module per sensor description, so sensor numbers run from 0 to
            // SensorDescriptions.Length - 1.
            _measurementModules = Enumerable.Range(0, description.SensorDescriptions.Length).Select(_ => new MeasurementModule(false)).ToArray();
            _valueCoodinator = ValueCoordinatorFactory.Create(description.AmpType);
            // Writes the type's default settings into each module, along with the current inch
            // flag. This line uses _valueCoodinator, so it must come after the factory call.
            _measurementModules.Foreach(c => WriteSensorDataAll(c, new TypedSensorData(_valueCoodinator)));

            // A missing coordinator, or a serial number containing "Emu" (ordinal match), makes
            // the library use the default sensor value coordinator.
            _sensorValueCoordinator = _valueCoodinator != null && _description.SerialNo.IndexOf("Emu", StringComparison.Ordinal) == -1 
                                    ? _valueCoodinator.SensorValueCoordinator 
                                    : SensorValueCoordinator.Default;
        }

        /// <summary>
        /// Creates a coordinator from the amplifier type on each call, without using the cached
        /// one, and returns the item's IsSensorSupport flag.
        /// </summary>
        public bool IsNeedSensorSend(int dataNo)
        {
            var valueCordinator = ValueCoordinatorFactory.Create(this._description.AmpType);
            return valueCordinator.GetDataValueSetting(dataNo).IsSensorSupport;
        }

        /// <summary>
        /// The store starts with only the eleven threshold and scaling keys, so the typed setters
        /// below have slots to write into. For example, a settingNoList holding only HI's data
        /// number returns a store holding only HI.
        /// </summary>
        public DataValueStore ReadSensorDataAll(IEnumerable<int> settingNoList, int sensorNo)
        {
            var measurementModule = GetMeasurementModule(sensorNo);
            var sensorData = new TypedSensorData(new DataValueStore
                                              {
                                                  {_valueCoodinator.DataNoHHLLEnabled, string.Empty},
                                                  {_valueCoodinator.DataNoHI, string.Empty},
                                                  {_valueCoodinator.DataNoLO, string.Empty},
                                                  {_valueCoodinator.DataNoHH, string.Empty},
                                                  {_valueCoodinator.DataNoLL, string.Empty},
                                                  {_valueCoodinator.DataNoPreset, string.Empty},
                                                  {_valueCoodinator.DataNoScaledValueAtPreset, string.Empty},
                                                  {_valueCoodinator.DataNoHysteresis, string.Empty},
                                                  {_valueCoodinator.DataNoScale, string.Empty},
                                                  {_valueCoodinator.DataNoOffset, string.Empty},
                                                  {_valueCoodinator.DataNoIsReverse, string.Empty},
                                              }, _valueCoodinator)
                                  {
                                      // The object initializer runs these setters in order after
                                      // the constructor. Each setter converts the module's value
                                      // to stored text and skips items the type lacks.
                                      HighestAndLowestEnabled = measurementModule.FiveOutEnabled,
                                      HI = measurementModule.HI,
                                      LO = measurementModule.LO,
                                      HH = measurementModule.HH,
                                      LL = measurementModule.LL,
                                      Preset = measurementModule.Preset,
                                      ScaledValueAtPreset = measurementModule.ScalingValueAtPreset,
                                      Hysteresis = measurementModule.Hysteresis,
                                      Scale = measurementModule.Span,
                                      Offset = measurementModule.Offset,
                                      IsReverse = measurementModule.IsReverse
                                  };

            // Keeps only the requested data numbers. Contains may walk settingNoList once for each
            // entry in the store.
            return new DataValueStore(sensorData.Store.Where(c => settingNoList.Contains(c.Key)).ToDictionary(c => c.Key, c => c.Value));
        }

        /// <summary>
        /// The typed view's coordinator comes from the amplifier type string, not the cached one.
        /// Only entries whose setting has IsSensorSupport are returned, which is the same test
        /// IsNeedSensorSend applies.
        /// </summary>
        public DataValueStore WriteSensorDataAll(DataValueStore store, int sensorNo)
        {
            var sensorData = new TypedSensorData(store, _description.AmpType);
            WriteSensorDataAll(GetMeasurementModule(sensorNo), sensorData);
            return new DataValueStore(store.Where(c => sensorData.Coordinator.GetDataValueSetting(c.Key).IsSensorSupport).ToDictionary(c => c.Key, c => c.Value));
        }

        /// <summary>
        /// Has the module compute thresholds and returns hysteresis, HI and LO as sensor send
        /// strings. Each is included only when the type defines that item, that is, when its data
        /// number is not -1.
        /// </summary>
        public DataValueStore CalcThresholdValues(int sensorNo)
        {
            var measurementModule = GetMeasurementModule(sensorNo);
            var calcResult = measurementModule.CalcThreshold();
            var list = new List<KeyValuePair<int, string>>();

            if (_valueCoodinator.DataNoHysteresis != -1)
                list.Add(new KeyValuePair<int, string>(_valueCoodinator.DataNoHysteresis,
                                        _valueCoodinator.SensorValueCoordinator.ToSensorSendString(calcResult.Hysteresis)));

            if (_valueCoodinator.DataNoHI != -1)
                list.Add(new KeyValuePair<int, string>(_valueCoodinator.DataNoHI,
                                        _valueCoodinator.SensorValueCoordinator.ToSensorSendString(calcResult.HI)));

            if (_valueCoodinator.DataNoLO != -1)
                list.Add(new KeyValuePair<int, string>(_valueCoodinator.DataNoLO,
                                        _valueCoodinator.SensorValueCoordinator.ToSensorSendString(calcResult.LO)));

            return new DataValueStore(list.ToDictionary(c => c.Key, c => c.Value));
        }

        /// <summary>
        /// Copies each item the type defines from the typed view into the module. It then sets the
        /// module's inch flag from UnitManager, so a unit change reaches a module only on its next
        /// write.
        /// </summary>
        private void WriteSensorDataAll(MeasurementModule module, TypedSensorData sensorData)
        {
            if (sensorData.Coordinator.DataNoHHLLEnabled != -1)
                module.FiveOutEnabled = sensorData.HighestAndLowestEnabled;

            if (sensorData.Coordinator.DataNoHI != -1)
                module.HI = sensorData.HI;

            if (sensorData.Coordinator.DataNoLO != -1)
                module.LO = sensorData.LO;

            if (sensorData.Coordinator.DataNoHH != -1)
                module.HH = sensorData.HH;

            if (sensorData.Coordinator.DataNoLL != -1)
                module.LL = sensorData.LL;

            if (sensorData.Coordinator.DataNoPreset != -1)
                module.Preset = sensorData.Preset;

            if (sensorData.Coordinator.DataNoScaledValueAtPreset != -1)
                module.ScalingValueAtPreset = sensorData.ScaledValueAtPreset;

            if (sensorData.Coordinator.DataNoHysteresis != -1)
                module.Hysteresis = sensorData.Hysteresis;

            if (sensorData.Coordinator.DataNoScale != -1)
                module.Span = sensorData.Scale;

            if (sensorData.Coordinator.DataNoOffset != -1)
                module.Offset = sensorData.Offset;

            if (sensorData.Coordinator.DataNoIsReverse != -1)
                module.IsReverse = sensorData.IsReverse;

            module.IsInch = UnitManager.Instance.IsInch;
        }

        public bool UseMeasurementLibrary() { return true; }

        /// <summary>
        /// Plain array indexing; an out-of-range index throws.
        /// </summary>
        public MeasurementModule GetMeasurementModule(int index)
        {
            return _measurementModules[index];
        }

        /// <summary>
        /// Preset, Reset and PresetReset index the module array directly, so a sensor number out of
        /// range throws.
        /// </summary>
        public bool Preset(int sensorNo)
        {
            return _measurementModules[sensorNo].PresetExecute();
        }

        public void Reset(int sensorNo)
        {
            _measurementModules[sensorNo].ResetExecute();
        }

        public void PresetReset(int sensorNo)
        {
            _measurementModules[sensorNo].PresetResetExecute();
        }
    }
}
