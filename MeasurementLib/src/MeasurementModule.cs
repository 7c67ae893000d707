/*
 * Keeps a native setting block and result block for a measurement calculation that runs in native
 * code, and exposes the settings as properties that read and write that block directly. Execute
 * sends a raw reading through the native routine and converts the result block into a
 * MeasurementResult. It also keeps the last output and scaled value for the next call and for
 * PresetExecute. CalcThreshold works the other way, mapping the scaled HI, LO and hysteresis
 * settings back to raw device units. Dispose frees both native blocks, so the properties and
 * Execute must not be used after it.
 */
using System;

namespace MeasurementLib
{
    public class MeasurementModule : IDisposable
    {
        /// <summary>
        /// These marker values are written into the setting block, and the native routine reports
        /// errors with them. PresetExecute compares against them to refuse an error reading as a
        /// preset.
        /// </summary>
        int UNKNOWN_ERROR_VALUE;
        int OVER_ERROR_VALUE;
        int UNDER_ERROR_VALUE;

        /// <summary>
        /// Both blocks are owned by this instance and stay allocated until FreeNativeMemory deletes
        /// them and sets the pointers to null.
        /// </summary>
        unsafe sCALC_MEAS_SETTING* psSetting;
        unsafe sCALC_MEAS_RESULT* psResult;

        /// <summary>
        /// These hold the latest Execute results; ResetExecute and PresetResetExecute set them back
        /// to zero.
        /// </summary>
        int previousRawValue;
        int previousScaledValue;
        byte previousOutput;

        /// <summary>
        /// Allocates the setting and result blocks with a span of 1, no offset, reverse or preset.
        /// The error markers are the integers GTMonitor's SensorValueCoordinator gives for its
        /// error, range-over and range-under texts.
        /// </summary>
        public unsafe MeasurementModule(bool isInch)
        {
            UNKNOWN_ERROR_VALUE = int.MaxValue;
            OVER_ERROR_VALUE = int.MaxValue - 1;
            UNDER_ERROR_VALUE = int.MinValue + 1;
            psSetting = (sCALC_MEAS_SETTING*)NativeMethods.allocate(sizeof(sCALC_MEAS_SETTING));
            psResult = (sCALC_MEAS_RESULT*)NativeMethods.allocate(sizeof(sCALC_MEAS_RESULT));
            psSetting->nSpan = NativeMethods.SPAN_ONE;
            psSetting->nUnknownValue = UNKNOWN_ERROR_VALUE;
            psSetting->nOverValue = OVER_ERROR_VALUE;
            psSetting->nUnderValue = UNDER_ERROR_VALUE;
            IsInch = isInch;
        }

        #region public API

        public unsafe int Span
        {
            get { return psSetting->nSpan; }
            set { psSetting->nSpan = value; }
        }

        public unsafe int Offset
        {
            get { return psSetting->nOffsetSpan; }
            set { psSetting->nOffsetSpan = value; }
        }

        public unsafe bool IsReverse
        {
            // Only the exact value 1 reads as true, so any other nonzero value in the block reads
            // as false.
            get { return psSetting->nReverse == 1; }
            set { psSetting->nReverse = value ? 1 : 0; }
        }

        public unsafe int Preset
        {
            get { return psSetting->bByPresetOn; }
            set { psSetting->bByPresetOn = value; }
        }

        public unsafe int ScalingValueAtPreset
        {
            get { return psSetting->nOffsetPreset; }
            set { psSetting->nOffsetPreset = value; }
        }

        public int RawValue
        {
            get { return previousRawValue; }
            // Setting this only stores the number and does not run the calculation.
            set { previousRawValue = value; }
        }

        public unsafe bool FiveOutEnabled
        {
            get { return psSetting->n5OutON == 1; }
            set { psSetting->n5OutON = value ? 1 : 0; }
        }

        public unsafe int HI
        {
            get { return psSetting->nHI; }
            set { psSetting->nHI = value; }
        }

        public unsafe int LO
        {
            get { return psSetting->nLO; }
            set { psSetting->nLO = value; }
        }

        public unsafe int HH
        {
            get { return psSetting->nHH; }
            set { psSetting->nHH = value; }
        }

        public unsafe int LL
        {
            get { return psSetting->nLL; }
            set { psSetting->nLL = value; }
        }

        public unsafe int Hysteresis
        {
            get { return psSetting->nHys; }
            set { psSetting->nHys = value; }
        }

        public unsafe bool IsInch
        {
            get { return psSetting->nNumber == 1; }
            set { psSetting->nNumber = value ? 1 : 0; }
        }
        #endregion public API
        #region helper
        private unsafe void FreeNativeMemory()
        {
            // Setting each pointer to null after deleting it means a later call skips that block
            // and does not delete it twice.
            if(psSetting != null)
            {
                NativeMethods.delete(psSetting);
                psSetting = null;
            }
            if(psResult != null)
            {
                NativeMethods.delete(psResult);
                psResult = null;
            }
        }
        #endregion helper
        #region UI execution
        public void ResetExecute()
        {
            previousOutput = 0;
            previousScaledValue = 0;
            previousRawValue = 0;
        }
        public unsafe bool PresetExecute()
        {
            int val = this.previousScaledValue;
            // An error marker is not a real reading, so the preset is left unchanged and false is
            // returned. Right after construction or ResetExecute, the stored value is 0 and
            // becomes the preset.
            if (val == UNKNOWN_ERROR_VALUE)
            {
                return false;
            }
            if (val == OVER_ERROR_VALUE)
            {
                return false;
            }
            if (val == UNDER_ERROR_VALUE)
            {
                return false;
            }
            psSetting->nOffsetPreset = val;
            return true;
        }
        public unsafe void PresetResetExecute()
        {
            previousScaledValue = 0;
            psSetting->nOffsetPreset = 0;
        }
        /// <summary>
        /// HI, LO and hysteresis converted back into the device's units: the inverse of the
        /// preset shift, offset, span, reverse (which swaps HI and LO) and inch conversion.
        /// </summary>
        public unsafe ThresholdValues CalcThreshold()
        {
            int hi = ToDeviceUnits(psSetting->nHI);
            int lo = ToDeviceUnits(psSetting->nLO);
            // The product is computed in long so multiplying by SPAN_ONE cannot overflow int. With
            // nSpan twice SPAN_ONE, a hysteresis of 50 gives 25.
            long hys = (long)psSetting->nHys * NativeMethods.SPAN_ONE / psSetting->nSpan;
            hys = Math.Abs(IsInch ? NativeMethods.FromInch(hys) : hys);
            // Negating values during the reverse step flips their order, so the converted LO
            // becomes the device HI and the reverse.
            return new ThresholdValues { HI = IsReverse ? lo : hi, LO = IsReverse ? hi : lo, Hysteresis = (int)hys };
        }

        private unsafe int ToDeviceUnits(int value)
        {
            // The preset shift is undone only when a preset offset is set. For example, value 1000
            // with nOffsetPreset 300 and bByPresetOn 100 gives 1200; with nOffsetSpan 200 and
            // nSpan equal to SPAN_ONE, raw is 1000, or -1000 when reversed.
            long scaled = psSetting->nOffsetPreset != 0 ? (long)value + psSetting->nOffsetPreset - psSetting->bByPresetOn : value;
            long raw = (scaled - psSetting->nOffsetSpan) * NativeMethods.SPAN_ONE / psSetting->nSpan;
            if (IsReverse) raw = -raw;
            return (int)(IsInch ? NativeMethods.FromInch(raw) : raw);
        }
        #endregion UI execution
        #region algorithm execution
        public unsafe MeasurementResult Execute(int rawValue)
        {
            previousRawValue = rawValue;
            // The previous pass/fail output is fed back into the native routine, which lets
            // hysteresis depend on the last state; it is 0 after construction or ResetExecute.
            // Any nonzero previous output is passed as 1, so this flag is always 0 or 1.
            int outputAliveEnabled = previousOutput > 0 ? 1 : 0;
            NativeMethods.calcMeasExe(psSetting, rawValue, previousOutput, outputAliveEnabled, psResult);

            MeasurementResult measurementResult = new MeasurementResult();

            // The native integer codes are cast straight into the enums with no range check.
            measurementResult.MeasurementStatus = (MeasurementStatus)psResult->nMeasurementErrorStatus;
            measurementResult.MeasurementValue = psResult->nMeasurementValue;
            measurementResult.ScaledStatus = (MeasurementStatus)psResult->nErrorCode;
            measurementResult.ScaledValue = psResult->nMeasurementValueAfterScaling;
            measurementResult.Output = (MeasurementOutput)psResult->nMeasurementOutput;

            // Storing these is what lets the next call pass the last output back in and lets
            // PresetExecute use the last scaled value.
            this.previousOutput = psResult->nMeasurementOutput;
            this.previousScaledValue = psResult->nMeasurementValueAfterScaling;
            return measurementResult;
        }
        #endregion algorithm execution
        #region dispose thread
        protected unsafe virtual void Dispose(bool disposing)
        {
            // The native blocks are freed only when disposing is true; a call with false frees
            // nothing.
            if (disposing)
            {
                this.FreeNativeMemory();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // Because the memory has already been released, finalization is suppressed for this
            // object.
            GC.SuppressFinalize(this);
        }
        #endregion dispose thread
    }
}
