namespace MeasurementLib
{
    /// <summary>
    /// Status of a measured or scaled value; the values mirror GTMonitor's ValueStatusType.
    /// </summary>
    public enum MeasurementStatus
    {
        OK = 0x0001,
        RangeOver = 0x0002,
        RangeUnder = 0x0004,
        Invalid = 0x0008
    }

    /// <summary>
    /// Judgement output; the bits mirror GTMonitor's ControlOutput. NONE for error values.
    /// </summary>
    public enum MeasurementOutput : byte
    {
        NONE = 0x00,
        HIGH = 0x01,
        LOW = 0x02,
        GO = 0x04,
        HH = 0x08,
        LL = 0x10
    }

    /// <summary>
    /// One Execute result. MeasurementValue is the value shown to the user (after scaling and
    /// preset); ScaledValue is the value after span/offset only, which PresetExecute stores.
    /// </summary>
    public class MeasurementResult
    {
        public MeasurementStatus MeasurementStatus { get; set; }
        public int MeasurementValue { get; set; }
        public MeasurementStatus ScaledStatus { get; set; }
        public int ScaledValue { get; set; }
        public MeasurementOutput Output { get; set; }
    }

    /// <summary>
    /// Thresholds converted back into the device's units by MeasurementModule.CalcThreshold.
    /// </summary>
    public class ThresholdValues
    {
        public int HI { get; set; }
        public int LO { get; set; }
        public int Hysteresis { get; set; }
    }
}
