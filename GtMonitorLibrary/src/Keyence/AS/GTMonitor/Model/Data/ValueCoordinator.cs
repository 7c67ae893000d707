/*
 * Loads one sensor type's data settings from XML into a store keyed by data number and answers
 * lookups on them. The constructor derives IsCalculator and CommunicationType from the type code
 * and then loads, in that order, because RefreshDataKeys reads IsCalculator. RefreshDataKeys scans
 * the settings once per DataType to learn which data number plays each role. It also builds the
 * SensorValueCoordinator from the value-format settings. Later lookups read only the store, and
 * unknown numbers get a read-only placeholder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Keyence.AS.GTMonitor.Common.Helper;
using Keyence.AS.GTMonitor.Model.Common;
using Keyence.AS.GTMonitor.Model.Sensor;
using Keyence.AS.GTMonitor.Model.Sensor.Data;
using Keyence.AS.GTMonitor.Model.Sensor.Types;

namespace Keyence.AS.GTMonitor.Model.Data
{
    /// <summary>
    /// 値の調整役
    /// </summary>
    public class ValueCoordinator
    {
        /// <summary>
        /// Filled once during construction by LoadDataSetting; its keys stay in ascending
        /// data-number order.
        /// </summary>
        private DataValueSettingStore _store;

        public bool IsAcceptable(int dataNo)
        {
            return _store.ContainsKey(dataNo);
        }

        public string TypeCode { get; private set; }

        public bool IsCalculator { get; private set; }

        public CommunicationType CommunicationType { get; private set; }

        /// <summary>
        /// Each DataNo property holds the data number of the first setting with the matching
        /// DataType, or -1 if there is none. DataNoTargetSensorCount uses 0 instead, and
        /// IsCalculator decides which one of the two calculator-type numbers gets set.
        /// </summary>
        public int DataNoHHLLEnabled { get; private set; }
        public int DataNoHH { get; private set; }
        public int DataNoHI { get; private set; }
        public int DataNoLO { get; private set; }
        public int DataNoLL { get; private set; }
        public int DataNoPreset { get; private set; }
        public int DataNoScaledValueAtPreset { get; private set; }
        public int DataNoScale { get; private set; }
        public int DataNoOffset { get; private set; }
        public int DataNoIsReverse { get; private set; }
        public int DataNoHysteresis { get; private set; }
        public int DataNoCalculatorType { get; private set; }
        public int DataNoPcCalculatorType { get; private set; }
        public int DataNoCalculationExpression { get; private set; }
        public int DataNoResponseTime { get; private set; }
        public int DataNoTargetSensorCount { get; private set; }

        /// <summary>
        /// センサ値の調整役
        /// </summary>
        public SensorValueCoordinator SensorValueCoordinator { get; private set; }

        /// <summary>
        /// 演算対象データ開始位置
        /// </summary>
        public int CalculateTargetsBeginDataNo { get { return 1000; } }

        /// <summary>
        /// 演算対象データ終了位置
        /// </summary>
        public int CalculateTargetsEndDataNo { get; private set; }


        /// <summary>
        /// A typeCode other than "Calculator" must not be null, because the Contains checks below
        /// would throw.
        /// </summary>
        public ValueCoordinator(Stream stream, string typeCode)
        {
            TypeCode = typeCode;
            IsCalculator = typeCode == "Calculator";
            // The checks run in order and the first match wins, so a code containing both EMU and
            // Serial gets None. A code matching nothing falls back to Usb.
            if (IsCalculator)
            {
                CommunicationType = CommunicationType.None;
            }
            else if (typeCode.Contains("EMU"))
            {
                CommunicationType = CommunicationType.None;
            }
            else if (typeCode.Contains("Serial"))
            {
                CommunicationType = CommunicationType.Rs232C;
            }
            else if (typeCode.Contains("Ether"))
            {
                CommunicationType = CommunicationType.Ethernet;
            }
            else
            {
                CommunicationType = CommunicationType.Usb;
            }

            LoadDataSetting(stream);
        }

        private void LoadDataSetting(Stream stream)
        {
            try
            {
                // The XML must follow DataValueSettingStore's contract, with a DataValueSettings
                // root and Entry items that hold DataNo and Setting.
                var serializer = new DataContractSerializer(typeof(DataValueSettingStore));
                // Disposing the reader does not close the caller's stream under the default
                // XmlReaderSettings, so the caller still owns the stream.
                using (var xmlReader = XmlReader.Create(stream))
                {
                    _store = (DataValueSettingStore)serializer.ReadObject(xmlReader);
                }
                RefreshDataKeys();

            }
            catch (Exception exception)
            {
                // Any read or RefreshDataKeys failure is logged and rethrown, so construction
                // fails rather than leaving a half-loaded instance.
                LoggerManager.Logger.LogError("プロジェクトファイルの読み込みエラー : \r\n{0}", exception);
                throw;
            }
        }

        /// <summary>
        /// Works like the stream overload but opens the named file as text and includes the file
        /// name in the logged error.
        /// </summary>
        private void LoadDataSetting(string filename)
        {
            try
            {
                var serializer = new DataContractSerializer(typeof(DataValueSettingStore));
                using (var xmlReader = XmlReader.Create(File.OpenText(filename)))
                {
                    _store = (DataValueSettingStore)serializer.ReadObject(xmlReader);
                }
                RefreshDataKeys();

            }
            catch (Exception exception)
            {
                LoggerManager.Logger.LogError("プロジェクトファイル[{0}]の読み込みエラー : \r\n{1}", filename, exception);
                throw;
            }
        }

        private void RefreshDataKeys()
        {
            // Values enumerate in ascending key order, so if several settings share a DataType,
            // FirstOrDefault picks the lowest data number.
            var value = _store.Values.FirstOrDefault(c => c.DataType == DataType.Scale);
            DataNoScale = (value == null) ? -1 : value.DataNo;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.Offset);
            DataNoOffset = (value == null) ? -1 : value.DataNo;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.IsReverse);
            DataNoIsReverse = (value == null) ? -1 : value.DataNo;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.Hysteresis);
            DataNoHysteresis = (value == null) ? -1 : value.DataNo;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.HighestAndLowestEnabled);
            DataNoHHLLEnabled = (value == null) ? -1 : value.DataNo;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.Highest);
            DataNoHH = (value == null) ? -1 : value.DataNo;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.High);
            DataNoHI = (value == null) ? -1 : value.DataNo;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.Low);
            DataNoLO = (value == null) ? -1 : value.DataNo;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.Lowest);
            DataNoLL = (value == null) ? -1 : value.DataNo;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.PresetValue);
            DataNoPreset = (value == null) ? -1 : value.DataNo;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.ScaledValueAtPreset);
            DataNoScaledValueAtPreset = (value == null) ? -1 : value.DataNo;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.ResponseTime);
            DataNoResponseTime = (value == null) ? -1 : value.DataNo;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.CalculationExpression);
            DataNoCalculationExpression = (value == null) ? -1 : value.DataNo;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.CalculatorType);
            // A calculator unit records its calculator-type setting under DataNoPcCalculatorType
            // and any other unit under DataNoCalculatorType; the unused property stays -1.
            if (IsCalculator)
            {
                DataNoCalculatorType = -1;
                DataNoPcCalculatorType = (value == null) ? -1 : value.DataNo;
            }
            else
            {
                DataNoCalculatorType = (value == null) ? -1 : value.DataNo;
                DataNoPcCalculatorType = -1;
            }

            // Unlike the other lookups, SingleOrDefault throws if two settings have
            // TargetSensorCount.
            value = _store.Values.SingleOrDefault(c => c.DataType == DataType.TargetSensorCount);
            DataNoTargetSensorCount = (value == null) ? 0 : value.DataNo;
            // Adds the data number found, or 0 if there is none, to 1000, so a setting at data
            // number 5 gives 1005.
            CalculateTargetsEndDataNo = CalculateTargetsBeginDataNo + DataNoTargetSensorCount;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.SensorValueLength);
            // A missing setting falls back to 8, and 4 below. A DefaultValue that int.Parse
            // rejects throws, which LoadDataSetting then logs and rethrows.
            var valueLength = (value == null) ? 8 : int.Parse(value.DefaultValue);

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.SensorValueFloatPoint);
            var floatPoint = (value == null) ? 4 : int.Parse(value.DefaultValue);

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.SensorValueErrorValue);
            // These four values stay null when their setting is absent and are passed on
            // unchanged.
            var errorValue = (value == null) ? null : value.DefaultValue;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.SensorValueRangeOverValue);
            var rangeOverValue = (value == null) ? null : value.DefaultValue;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.SensorValueRangeUnderValue);
            var rangeUnderValue = (value == null) ? null : value.DefaultValue;

            value = _store.Values.FirstOrDefault(c => c.DataType == DataType.SensorValueInvalidValue);
            var invalidValue = (value == null) ? null : value.DefaultValue;

            SensorValueCoordinator = new SensorValueCoordinator(valueLength, floatPoint, errorValue, rangeOverValue, rangeUnderValue, invalidValue);
        }

        /// <summary>
        /// 読み取り専用の項目のデータ番号一覧取得
        /// </summary>
        public IEnumerable<int> GetReadonlyDataNumbers()
        {
            // Lazy query, re-evaluated on each enumeration, in ascending data-number order.
            return _store.Where(c => c.Value.IsReadonly).Select(c => c.Key);
        }

        /// <summary>
        /// 設定する項目のデータ番号一覧取得
        /// </summary>
        public IEnumerable<int> GetSettingDataNumbers()
        {
            return _store.Select(c => c.Key);
        }

        /// <summary>
        /// プロジェクトファイルからデータ設定情報を取得します。
        /// </summary>
        /// <param name="dataNo"></param>
        /// <returns></returns>
        public DataValueSetting GetDataValueSetting(int dataNo)
        {
            // An unknown number gets a new placeholder instead of an exception: Invalid type,
            // read-only, full decimal range, and an empty DefaultValue from the constructor.
            if (!_store.ContainsKey(dataNo))
            {
                return new DataValueSetting
                {
                    DataValueType = DataValueType.Invalid,
                    DataNo = dataNo,
                    Text = "存在しないデータ番号です",
                    IsReadonly = true,
                    Range = new DataValueRange(decimal.MinValue, decimal.MaxValue)
                };
            }

            // Returns the stored instance itself, so caller changes affect later lookups.
            return _store[dataNo];
        }

        /// <summary>
        /// アプリケーションで使用する、センサーの設定情報の既定値を取得します。
        /// </summary>
        /// <returns></returns>
        public DataValueStore GetDefaultSetting()
        {
            // Maps each stored data number to its DefaultValue. Every key comes from the store, so
            // the placeholder branch is never reached here.
            var dataValueStore = new DataValueStore(_store.Select(c => c.Key).ToDictionary(c => c, c => GetDataValueSetting(c).DefaultValue));


            return dataValueStore;
        }

    }
}
