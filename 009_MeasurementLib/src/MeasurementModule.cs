using System;

namespace MeasurementLib
{
    public class MeasurementModule : IDisposable
    {
        int UNKNOWN_ERROR_VALUE;
        int OVER_ERROR_VALUE;
        int UNDER_ERROR_VALUE;

        unsafe sCALC_MEAS_SETTING* psSetting;
        unsafe sCALC_MEAS_RESULT* psResult;

        int previousRawValue;
        int previousScaledValue;
        byte previousOutput;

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
            // Only a stored value of exactly 1 reads as true; any other number reads as false.
            get { return psSetting->nReverse == 1 ? true : false; }
            set
            {
                int reverse = value == true ? 1 : 0;
                psSetting->nReverse = reverse;
            }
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
            set { previousRawValue = value; }
        }

        public unsafe bool FiveOutEnabled
        {
            get { return psSetting->n5OutON == 1 ? true : false; }
            set
            {
                int n5OutON = value == true ? 1 : 0;
                psSetting->n5OutON = n5OutON;
            }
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
            get { return psSetting->nNumber == 1 ? true : false; }
            set
            {
                int nNumber = value == true ? 1 : 0;
                psSetting->nNumber = nNumber;
            }
        }
        #endregion public API
        #region helper
        /// <summary>
        /// Pointers are set to null after deletion, so a second call deletes nothing twice.
        /// </summary>
        private unsafe void FreeNativeMemory()
        {
            if(psSetting != null)
            {
                NativeMethods.delete((void*)psSetting);
                psSetting = null;
            }
            if(psResult != null)
            {
                NativeMethods.delete((void*)psResult);
                psResult = null;
            }
        }
        #endregion helper
        #region UI execution
        /// <summary>
        /// Clears the kept output, so the next Execute starts with no previous output.
        /// </summary>
        public void ResetExecute()
        {
            previousOutput = 0;
            previousScaledValue = 0;
            previousRawValue = 0;
        }
        /// <summary>
        /// Copies the last scaled value into the preset offset; returns false and leaves the preset
        /// unchanged when that value equals any error marker.
        /// </summary>
        public unsafe bool PresetExecute()
        {
            int val = this.previousScaledValue;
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
        /// <summary>
        /// Clears both the kept scaled value and the preset offset, so an immediate PresetExecute
        /// stores 0.
        /// </summary>
        public unsafe void PresetResetExecute()
        {
            previousScaledValue = 0;
            psSetting->nOffsetPreset = 0;
        }
        #endregion UI execution
        #region algorithm execution
        public unsafe MeasurementResult Execute(int rawValue)
        {
            previousRawValue = rawValue;
            // The previous pass/fail output is fed back into the native routine, which lets
            // hysteresis depend on the last state; it is 0 after construction or ResetExecute.
            byte outputAliveEnabled = previousOutput;
            // Any nonzero previous output is passed as 1, so this flag is always 0 or 1.
            int outputAliveEnabledValue = outputAliveEnabled > 0 ? 1 : 0;
            NativeMethods.calcMeasExe(psSetting, rawValue, outputAliveEnabled, outputAliveEnabledValue, psResult);

            MeasurementResult measurementResult = new MeasurementResult();

            measurementResult.MeasurementStatus = (MeasurementStatus)psResult->nMeasurementErrorStatus;
            measurementResult.MeasurementValue = psResult->nMeasurementValue;
            measurementResult.ScaledStatus = (MeasurementStatus)psResult->nErrorCode;
            measurementResult.ScaledValue = psResult->nMeasurementValueAfterScaling;
            measurementResult.Output = (MeasurementOutput)psResult->nMeasurementOutput;

            // Stored only after the call, so this call saw the output from the prior reading, and
            // the next call sees this one.
            this.previousOutput = psResult->nMeasurementOutput;
            this.previousScaledValue = psResult->nMeasurementValueAfterScaling;
            return measurementResult;
        }
        #endregion algorithm execution
        #region dispose thread
        protected unsafe virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.FreeNativeMemory();
            }
        }
        /// <summary>
        /// The native memory is freed here, so the finalizer call is suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion dispose thread
    }
}
