/*
 * Wraps a setting store of strings, keyed by data number, with typed properties for one sensor or
 * calculator. A ValueCoordinator tells which data numbers exist for the type and converts between
 * integers and stored strings. Each property first asks the coordinator whether its data number is
 * acceptable; if it is not, the getter returns a neutral default and the setter does nothing, so
 * the same code serves types that lack an item. Calculator targets occupy consecutive store slots
 * starting at CalculateTargetsBeginDataNo, with their count kept in a slot of its own. In
 * FreeFormat mode the targets are instead parsed from the expression, and all list edits are
 * ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Common.Extensions;

namespace Keyence.AS.GTMonitor.Model.Data
{
    public class TypedSensorData
    {

        /// <summary>
        /// Supplies data numbers, acceptability checks, value conversion and defaults; it is set
        /// once in the constructor and never replaced.
        /// </summary>
        private readonly ValueCoordinator _coordinator;

        public string TypeCode { get { return _coordinator.TypeCode; } }

        public ValueCoordinator Coordinator { get { return _coordinator; } }

        /// <summary>
        /// Holds each value as a string keyed by data number; every typed property reads and writes
        /// through it.
        /// </summary>
        public DataValueStore Store { get; private set; }

        #region DataValues
        /// <summary>
        /// Stored as a string in the sensor's format and converted both ways by the coordinator.
        /// When the type lacks the item, it reads as 0 and writes are ignored.
        /// </summary>
        public int Scale
        {
            get
            {
                if (!_coordinator.IsAcceptable(_coordinator.DataNoScale))
                    return 0;

                return _coordinator.SensorValueCoordinator.FromSensorStoredValue(Store[_coordinator.DataNoScale]);
            }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoScale))
                    Store[_coordinator.DataNoScale] = _coordinator.SensorValueCoordinator.ToSensorStoredString(value);
            }
        }

        public int Offset
        {
            get
            {
                if (!_coordinator.IsAcceptable(_coordinator.DataNoOffset))
                    return 0;

                return _coordinator.SensorValueCoordinator.FromSensorStoredValue(Store[_coordinator.DataNoOffset]);
            }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoOffset))
                    Store[_coordinator.DataNoOffset] = _coordinator.SensorValueCoordinator.ToSensorStoredString(value);
            }
        }

        /// <summary>
        /// When the type has no enable flag, the highest and lowest pair counts as enabled exactly
        /// when the HH item exists. Otherwise any stored text other than "0" means enabled.
        /// </summary>
        public bool HighestAndLowestEnabled
        {
            get
            {
                if (!_coordinator.IsAcceptable(_coordinator.DataNoHHLLEnabled))
                    return _coordinator.IsAcceptable(_coordinator.DataNoHH);

                return Store[_coordinator.DataNoHHLLEnabled] != "0";
            }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoHHLLEnabled))
                    Store[_coordinator.DataNoHHLLEnabled] = value ? "1" : "0";
            }
        }

        public int Hysteresis
        {
            get
            {
                if (!_coordinator.IsAcceptable(_coordinator.DataNoHysteresis))
                    return 0;

                return _coordinator.SensorValueCoordinator.FromSensorStoredValue(Store[_coordinator.DataNoHysteresis]);
            }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoHysteresis))
                    Store[_coordinator.DataNoHysteresis] = _coordinator.SensorValueCoordinator.ToSensorStoredString(value);
            }
        }

        /// <summary>
        /// True only when the item exists and its stored text is not "0"; it is written as "1" or
        /// "0".
        /// </summary>
        public bool IsReverse
        {
            get { return _coordinator.IsAcceptable(_coordinator.DataNoIsReverse) && Store[_coordinator.DataNoIsReverse] != "0"; }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoIsReverse))
                    Store[_coordinator.DataNoIsReverse] = value ? "1" : "0";
            }
        }

        /// <summary>
        /// Outer upper threshold. As with the other numeric items, 0 is returned both for a real
        /// zero and for a missing item, so use GetVisible to tell the two apart.
        /// </summary>
        public int HH
        {
            get
            {
                if (!_coordinator.IsAcceptable(_coordinator.DataNoHH))
                    return 0;

                return _coordinator.SensorValueCoordinator.FromSensorStoredValue(Store[_coordinator.DataNoHH]);
            }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoHH))
                    Store[_coordinator.DataNoHH] = _coordinator.SensorValueCoordinator.ToSensorStoredString(value);
            }
        }

        public int HI
        {
            get
            {
                if (!_coordinator.IsAcceptable(_coordinator.DataNoHI))
                    return 0;

                return _coordinator.SensorValueCoordinator.FromSensorStoredValue(Store[_coordinator.DataNoHI]);
            }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoHI))
                    Store[_coordinator.DataNoHI] = _coordinator.SensorValueCoordinator.ToSensorStoredString(value);
            }
        }

        public int LO
        {
            get
            {
                if (!_coordinator.IsAcceptable(_coordinator.DataNoLO))
                    return 0;

                return _coordinator.SensorValueCoordinator.FromSensorStoredValue(Store[_coordinator.DataNoLO]);
            }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoLO))
                    Store[_coordinator.DataNoLO] = _coordinator.SensorValueCoordinator.ToSensorStoredString(value);
            }
        }

        public int LL
        {
            get
            {
                if (!_coordinator.IsAcceptable(_coordinator.DataNoLL))
                    return 0;

                return _coordinator.SensorValueCoordinator.FromSensorStoredValue(Store[_coordinator.DataNoLL]);
            }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoLL))
                    Store[_coordinator.DataNoLL] = _coordinator.SensorValueCoordinator.ToSensorStoredString(value);
            }
        }

        /// <summary>
        /// Preset value. Like ScaledValueAtPreset below, it is converted the same way as Scale.
        /// </summary>
        public int Preset
        {
            get
            {
                if (!_coordinator.IsAcceptable(_coordinator.DataNoPreset))
                    return 0;

                return _coordinator.SensorValueCoordinator.FromSensorStoredValue(Store[_coordinator.DataNoPreset]);
            }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoPreset))
                    Store[_coordinator.DataNoPreset] = _coordinator.SensorValueCoordinator.ToSensorStoredString(value);
            }
        }

        public int ScaledValueAtPreset
        {
            get
            {
                if (!_coordinator.IsAcceptable(_coordinator.DataNoScaledValueAtPreset))
                    return 0;

                return _coordinator.SensorValueCoordinator.FromSensorStoredValue(Store[_coordinator.DataNoScaledValueAtPreset]);
            }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoScaledValueAtPreset))
                    Store[_coordinator.DataNoScaledValueAtPreset] = _coordinator.SensorValueCoordinator.ToSensorStoredString(value);
            }
        }

        /// <summary>
        /// Kept as raw text with no conversion; returns "0" when the type lacks the item.
        /// </summary>
        public string ResponseTime
        {
            get
            {
                if (!_coordinator.IsAcceptable(_coordinator.DataNoResponseTime))
                    return "0";

                return Store[_coordinator.DataNoResponseTime];
            }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoResponseTime))
                    Store[_coordinator.DataNoResponseTime] = value;
            }
        }

        /// <summary>
        /// Stored as the enum member's name and read back with Enum.Parse, which throws if the text
        /// is neither a name nor a number of CalculateType. Types without the item read as Maximum.
        /// </summary>
        public CalculateType PcCalculatorType
        {
            get
            {
                if (!_coordinator.IsAcceptable(_coordinator.DataNoPcCalculatorType))
                    return CalculateType.Maximum;

                return (CalculateType)Enum.Parse(typeof(CalculateType), Store[_coordinator.DataNoPcCalculatorType]);
            }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoPcCalculatorType))
                    Store[_coordinator.DataNoPcCalculatorType] = value.ToString();
            }
        }

        /// <summary>
        /// A null stored value reads as an empty string.
        /// </summary>
        public string CalculationExpression
        {
            get
            {
                if (!_coordinator.IsAcceptable(_coordinator.DataNoCalculationExpression))
                    return string.Empty;

                return Store[_coordinator.DataNoCalculationExpression]??string.Empty;
            }
            set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoCalculationExpression))
                    Store[_coordinator.DataNoCalculationExpression] = value;
            }
        }

        /// <summary>
        /// In FreeFormat mode, the count is the number of symbols parsed from the expression,
        /// recomputed on each read. Otherwise it is the integer in its own slot, read with
        /// int.Parse and written with the invariant culture. The setter is private, so only the
        /// target-list methods change it.
        /// </summary>
        public int TargetSensorCount
        {
            get
            {
                if (PcCalculatorType == CalculateType.FreeFormat)
                    return GetCalculationExpressionTarget().Length;

                if (!_coordinator.IsAcceptable(_coordinator.DataNoTargetSensorCount))
                    return 0;

                return int.Parse(Store[_coordinator.DataNoTargetSensorCount]);
            }
            private set
            {
                if (_coordinator.IsAcceptable(_coordinator.DataNoTargetSensorCount))
                    Store[_coordinator.DataNoTargetSensorCount] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Reparses the expression on every call, so code that indexes targets one by one reparses
        /// once per index.
        /// </summary>
        private string[] GetCalculationExpressionTarget()
        {
            return CalculatorFreeFormatData.GenerateSymbolNameList(CalculationExpression).ToArray();
        }
        #endregion

        /// <summary>
        /// Starts from a fresh copy of the coordinator's default settings.
        /// </summary>
        public TypedSensorData(ValueCoordinator coordinator)
        {
            this._coordinator = coordinator;
            this.Store = this._coordinator.GetDefaultSetting();
        }

        /// <summary>
        /// Builds the coordinator from the type code through the factory, then loads its defaults.
        /// </summary>
        public TypedSensorData(string typeCode)
        {
            this._coordinator = ValueCoordinatorFactory.Create(typeCode);
            this.Store = this._coordinator.GetDefaultSetting();
        }

        /// <summary>
        /// Uses the given store instead of defaults; the coordinator still comes from the type
        /// code.
        /// </summary>
        public TypedSensorData(DataValueStore store, string typeCode)
        {
            this._coordinator = ValueCoordinatorFactory.Create(typeCode);
            this.Store = store;
        }

        public TypedSensorData(DataValueStore store, ValueCoordinator coordinator)
        {
            this._coordinator = coordinator;
            this.Store = store;
        }

        #region CalculatorSensorTargetManipulations
        /// <summary>
        /// Outside FreeFormat, the count is taken when this is called, but each slot is read lazily
        /// as the result is enumerated.
        /// </summary>
        public IEnumerable<string> TargetSensors()
        {
            if (PcCalculatorType == CalculateType.FreeFormat)
                return GetCalculationExpressionTarget();

            return Enumerable.Range(0, TargetSensorCount).Select(GetTargetSensor);
        }

        /// <summary>
        /// The index is not checked against the count. For example, with the targets beginning at
        /// data number 100, index 2 reads slot 102.
        /// </summary>
        public string GetTargetSensor(int index)
        {
            if (PcCalculatorType == CalculateType.FreeFormat)
                return GetCalculationExpressionTarget()[index];

            return Store[_coordinator.CalculateTargetsBeginDataNo + index];
        }

        /// <summary>
        /// Shifts entries one slot right, from the end down to index, then writes the new sensor.
        /// For example, [A,B] with X inserted at 0: the count becomes 3, slot 2 takes B, slot 1
        /// takes A and slot 0 takes X, giving [X,A,B].
        /// </summary>
        public void InsertTargetSensor(int index, string sensor)
        {
            if (PcCalculatorType == CalculateType.FreeFormat)
                return;

            // Refuses the insert when CalculateTargetsEndDataNo is at most the current count plus
            // one.
            if (_coordinator.CalculateTargetsEndDataNo <= (TargetSensorCount+1))
                throw new InvalidOperationException("これ以上追加できません");

            // The count is raised before shifting, so the loop starts at the new last slot.
            ++TargetSensorCount;

            for (var i = TargetSensorCount - 1; i > index; i--)
                Store[_coordinator.CalculateTargetsBeginDataNo + i] = Store[_coordinator.CalculateTargetsBeginDataNo + i - 1];

            Store[_coordinator.CalculateTargetsBeginDataNo + index] = sensor;
        }

        /// <summary>
        /// Shifts later entries one slot left over the removed one, then lowers the count. For
        /// example, [A,B,C] with index 0 removed leaves the slots as [B,C,C] with count 2; the last
        /// C is no longer counted.
        /// </summary>
        public void DeleteTargetSensor(int index)
        {
            if (PcCalculatorType == CalculateType.FreeFormat)
                return;

            if (TargetSensorCount <= index)
                throw new InvalidOperationException("センサが存在しません");

            // -1 is the index RemoveTargetSensor uses for a sensor it did not find.
            if (index == -1)
                throw new InvalidOperationException("センサが存在しません");

            for (var i = index + 1; i < TargetSensorCount ; i++)
                Store[_coordinator.CalculateTargetsBeginDataNo + i - 1] = Store[_coordinator.CalculateTargetsBeginDataNo + i];

            --TargetSensorCount;
        }

        /// <summary>
        /// Writes to slot Begin+count, and the postfix ++ then raises the count. The limit check
        /// compares the count directly with CalculateTargetsEndDataNo.
        /// </summary>
        public void AddTargetSensor(string sensor)
        {
            if (PcCalculatorType == CalculateType.FreeFormat)
                return;

            if (TargetSensorCount == _coordinator.CalculateTargetsEndDataNo)
                throw new InvalidOperationException("これ以上追加できません");

            Store[_coordinator.CalculateTargetsBeginDataNo + TargetSensorCount++] = sensor;
        }

        /// <summary>
        /// Finds the first slot whose text equals sensor by ordinal comparison and deletes it;
        /// later duplicates stay in the list.
        /// </summary>
        public void RemoveTargetSensor(string sensor)
        {
            if (PcCalculatorType == CalculateType.FreeFormat)
                return;

            var index = -1;
            for (var i = 0; i < TargetSensorCount; i++)
            {
                if (Store[_coordinator.CalculateTargetsBeginDataNo + i] != sensor)
                    continue;

                index = i;
                break;
            }

            if (index == -1)
                throw new InvalidOperationException("センサが存在しません");

            DeleteTargetSensor(index);
        }

        /// <summary>
        /// Only resets the count to zero. Slot contents are left in place but fall outside the
        /// count.
        /// </summary>
        public void ClearTargetSensor()
        {
            if (PcCalculatorType == CalculateType.FreeFormat)
                return;

            TargetSensorCount = 0;
        }

        /// <summary>
        /// Adds sensors one at a time, so an exception partway through leaves the earlier ones
        /// added.
        /// </summary>
        public void AddRangeSensor(IEnumerable<string> sensors)
        {
            sensors.Foreach(AddTargetSensor);
        }

        /// <summary>
        /// Removes sensors one at a time; a sensor that is not found throws after the earlier ones
        /// are already gone.
        /// </summary>
        public void RemoveRangeTargetSensor(IEnumerable<string> sensors)
        {
            sensors.Foreach(RemoveTargetSensor);
        }
        #endregion

        /// <summary>
        /// An item is visible when the coordinator accepts its data number for this type.
        /// </summary>
        public bool GetVisible(int dataNo)
        {
            return _coordinator.IsAcceptable(dataNo);
        }

        /// <summary>
        /// An item is enabled only if it exists, is not read-only, and, when it depends on another
        /// item (DependencyDataNo is not -1), that item's stored text equals or differs from
        /// Condition as ConditionType says. For example, IsEquals with Condition "1" enables the
        /// item only while the dependency holds "1".
        /// </summary>
        public bool GetEnabled(int dataNo)
        {
            if (!_coordinator.IsAcceptable(dataNo))
                return false;

            var dataValueSetting = _coordinator.GetDataValueSetting(dataNo);
            if (dataValueSetting.IsReadonly)
                return false;

            if (dataValueSetting.DependencyDataNo == -1)
                return true;

            return (dataValueSetting.ConditionType == DependencyConditionType.IsEquals)
                       ? Store[dataValueSetting.DependencyDataNo] == dataValueSetting.Condition
                       : Store[dataValueSetting.DependencyDataNo] != dataValueSetting.Condition;
        }

        /// <summary>
        /// Copies the default value back into Store for each item whose setting lacks
        /// NotInitialize. Items marked NotInitialize, and keys that have no default, keep their
        /// values.
        /// </summary>
        public void Initialize()
        {
            _coordinator.GetDefaultSetting().Where(c => !_coordinator.GetDataValueSetting(c.Key).NotInitialize).Foreach(c => Store[c.Key] = c.Value);
        }
    }
}
