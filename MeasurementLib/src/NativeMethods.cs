using System;
using System.Runtime.InteropServices;

namespace MeasurementLib
{
    /// <summary>
    /// Measurement settings kept in unmanaged memory. Values are integers with 4 decimals
    /// (×10^4, as GTMonitor's sensor values); nSpan 10000 is a gain of 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sCALC_MEAS_SETTING
    {
        public int nSpan;
        public int nOffsetSpan;
        public int nReverse;
        public int bByPresetOn;
        public int nOffsetPreset;
        public int n5OutON;
        public int nHI;
        public int nLO;
        public int nHH;
        public int nLL;
        public int nHys;
        public int nNumber;
        public int nUnknownValue;
        public int nOverValue;
        public int nUnderValue;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct sCALC_MEAS_RESULT
    {
        public int nMeasurementErrorStatus;
        public int nMeasurementValue;
        public int nErrorCode;
        public int nMeasurementValueAfterScaling;
        public byte nMeasurementOutput;
    }

    /// <summary>
    /// The calculation core: memory for the setting and result blocks, and the measurement
    /// calculation itself.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        public const int SPAN_ONE = 10000;

        public static void* allocate(int size)
        {
            void* block = (void*)Marshal.AllocHGlobal(size);
            byte* bytes = (byte*)block;
            for (int i = 0; i < size; i++)
            {
                bytes[i] = 0;
            }
            return block;
        }

        public static void delete(void* block)
        {
            Marshal.FreeHGlobal((IntPtr)block);
        }

        /// <summary>
        /// raw (device mm) → inch when nNumber is 1 → reverse → span and offset (the scaled value)
        /// → preset shift (the measurement value) → judgement. Error markers pass through with
        /// their status and no output. previousOutput is the last judgement; when
        /// outputAliveEnabled is 1 it holds HIGH/LOW/HH/LL until the value passes the threshold by
        /// the hysteresis.
        /// </summary>
        public static void calcMeasExe(sCALC_MEAS_SETTING* setting, int rawValue, byte previousOutput, int outputAliveEnabled, sCALC_MEAS_RESULT* result)
        {
            MeasurementStatus status = MeasurementStatus.OK;
            if (rawValue == setting->nUnknownValue) status = MeasurementStatus.Invalid;
            else if (rawValue == setting->nOverValue) status = MeasurementStatus.RangeOver;
            else if (rawValue == setting->nUnderValue) status = MeasurementStatus.RangeUnder;

            result->nMeasurementErrorStatus = (int)status;
            result->nErrorCode = (int)status;
            if (status != MeasurementStatus.OK)
            {
                result->nMeasurementValue = rawValue;
                result->nMeasurementValueAfterScaling = rawValue;
                result->nMeasurementOutput = (byte)MeasurementOutput.NONE;
                return;
            }

            long value = setting->nNumber == 1 ? ToInch(rawValue) : rawValue;
            if (setting->nReverse == 1) value = -value;
            value = value * setting->nSpan / SPAN_ONE + setting->nOffsetSpan;
            int scaled = (int)value;
            int measured = setting->nOffsetPreset != 0 ? scaled - setting->nOffsetPreset + setting->bByPresetOn : scaled;

            result->nMeasurementValueAfterScaling = scaled;
            result->nMeasurementValue = measured;
            result->nMeasurementOutput = (byte)Judge(setting, measured, outputAliveEnabled == 1 ? previousOutput : (byte)0);
        }

        private static MeasurementOutput Judge(sCALC_MEAS_SETTING* setting, int value, byte previousOutput)
        {
            MeasurementOutput previous = (MeasurementOutput)previousOutput;
            int hys = setting->nHys;
            if (setting->n5OutON == 1)
            {
                if (value > setting->nHH - (previous == MeasurementOutput.HH ? hys : 0)) return MeasurementOutput.HH;
                if (value < setting->nLL + (previous == MeasurementOutput.LL ? hys : 0)) return MeasurementOutput.LL;
            }
            bool wasHigh = previous == MeasurementOutput.HIGH || previous == MeasurementOutput.HH;
            bool wasLow = previous == MeasurementOutput.LOW || previous == MeasurementOutput.LL;
            if (value > setting->nHI - (wasHigh ? hys : 0)) return MeasurementOutput.HIGH;
            if (value < setting->nLO + (wasLow ? hys : 0)) return MeasurementOutput.LOW;
            return MeasurementOutput.GO;
        }

        /// <summary>mm with 4 decimals → inch with 5 decimals.</summary>
        public static long ToInch(long mm)
        {
            return mm * 100 / 254;
        }

        public static long FromInch(long inch)
        {
            return inch * 254 / 100;
        }
    }
}
