using System;
using System.Globalization;
using Keyence.AS.GTMonitor.Model.Sensor.Data;

namespace Keyence.AS.GTMonitor.Model.Common
{
    /// <summary>
    /// Converts sensor value texts to integers and back. A text is a sign and valueLength
    /// characters with floatPoint decimals ("+001.2345" for 8 and 4); the integer is the value
    /// ×10^floatPoint (12345). The error/invalid, range-over and range-under texts map to the
    /// marker integers that MeasurementLib's MeasurementModule passes through; text that does not
    /// parse reads as the error marker.
    /// </summary>
    public class SensorValueCoordinator
    {
        public const int ERROR_VALUE = int.MaxValue;
        public const int RANGE_OVER_VALUE = int.MaxValue - 1;
        public const int RANGE_UNDER_VALUE = int.MinValue + 1;

        private static readonly SensorValueCoordinator DEFAULT = new SensorValueCoordinator(8, 4, Constants.INVALID_ERROR_DATA, null, null, null);

        private readonly int _valueLength;
        private readonly int _floatPoint;
        private readonly string _error;
        private readonly string _rangeOver;
        private readonly string _rangeUnder;
        private readonly string _invalid;

        public static SensorValueCoordinator Default { get { return DEFAULT; } }

        /// <summary>
        /// Stored and sent texts use the same scale, so a stored value divides by 1.
        /// </summary>
        public int StoredValueScale { get { return 1; } }

        public SensorValueCoordinator(int valueLength) : this(valueLength, 0, null, null, null, null) { }

        public SensorValueCoordinator(int valueLength, int floatPoint, string error, string rangeOver, string rangeUnder, string invalid)
        {
            _valueLength = valueLength;
            _floatPoint = floatPoint;
            _error = error;
            _rangeOver = rangeOver;
            _rangeUnder = rangeUnder;
            _invalid = invalid;
        }

        public int FromSensorStoredValue(string text)
        {
            if (text == _rangeOver && text != null) return RANGE_OVER_VALUE;
            if (text == _rangeUnder && text != null) return RANGE_UNDER_VALUE;
            decimal value;
            if (!decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return ERROR_VALUE;
            value = Math.Round(value * Scale);
            if (value >= ERROR_VALUE || value <= RANGE_UNDER_VALUE) return ERROR_VALUE;
            return (int)value;
        }

        public string ToSensorStoredString(int value)
        {
            switch (value)
            {
                case ERROR_VALUE: return _error ?? _invalid;
                case RANGE_OVER_VALUE: return _rangeOver;
                case RANGE_UNDER_VALUE: return _rangeUnder;
            }
            var digits = (Math.Abs((decimal)value) / Scale).ToString("F" + _floatPoint, CultureInfo.InvariantCulture);
            return (value < 0 ? "-" : "+") + digits.PadLeft(_valueLength, '0');
        }

        public string ToSensorSendString(int value)
        {
            return ToSensorStoredString(value);
        }

        /// <summary>10^floatPoint.</summary>
        private decimal Scale
        {
            get { return (decimal)Math.Pow(10, _floatPoint); }
        }
    }
}
