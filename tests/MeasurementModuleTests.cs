/*
 * Drives MeasurementModule directly through Execute, changing its scaling, preset, threshold and
 * hysteresis properties between calls and checking the MeasurementResult it returns. Each test
 * starts from Module, with HI 10000 and LO -10000, and the expected values trace the scaling by
 * hand. Execute keeps state across calls. The last executed value feeds PresetExecute, and the
 * last judged output feeds the hysteresis, so the order of calls within a test matters.
 */
using MeasurementLib;
using Xunit;

namespace Tortavik.Tests {
    public class MeasurementModuleTests {
        /// <summary>
        /// The raw value that comes back as Invalid; int.MaxValue - 1 and int.MinValue + 1 give
        /// RangeOver and RangeUnder.
        /// </summary>
        private const int Unknown = int.MaxValue;

        private static MeasurementModule Module() {
            // false selects millimetres; the inch test passes true.
            return new MeasurementModule(false) { HI = 10000, LO = -10000 };
        }

        [Fact]
        public void ScalesWithSpanOffsetAndReverse() {
            using(MeasurementModule module = Module()) {
                // With default span and offset, the input passes through unchanged.
                Assert.Equal(12345, module.Execute(12345).MeasurementValue);
                module.Span = 20000;
                module.Offset = 5000;
                // Span 20000 doubles the input: 1234 becomes 2468, plus the 5000 offset gives
                // 7468.
                Assert.Equal(2 * 1234 + 5000, module.Execute(1234).ScaledValue);
                module.IsReverse = true;
                MeasurementResult result = module.Execute(1234);
                // Reverse negates the doubled value before the offset: -2468 + 5000 = 2532, within
                // HI and LO, so the status is OK.
                Assert.Equal(-2 * 1234 + 5000, result.MeasurementValue);
                Assert.Equal(MeasurementStatus.OK, result.MeasurementStatus);
            }
        }

        [Fact]
        public void PresetShiftsToThePresetValueAndResetClearsIt() {
            using(MeasurementModule module = Module()) {
                module.Preset = 500;
                module.Execute(3000);
                // Stores the last executed value, 3000, as the scaling value at preset.
                Assert.True(module.PresetExecute());
                Assert.Equal(3000, module.ScalingValueAtPreset);
                // Later values shift by the preset minus that stored value: 3000 gives 500, and
                // 4000 gives 4000 - 3000 + 500 = 1500.
                Assert.Equal(500, module.Execute(3000).MeasurementValue);
                Assert.Equal(1500, module.Execute(4000).MeasurementValue);

                module.PresetResetExecute();
                // Reset clears the stored value to 0, so 4000 reads as 4000 again.
                Assert.Equal(0, module.ScalingValueAtPreset);
                Assert.Equal(4000, module.Execute(4000).MeasurementValue);
            }
        }

        [Fact]
        public void ErrorMarkersPassThroughAndBlockPreset() {
            using(MeasurementModule module = Module()) {
                module.Span = 20000;
                // A marker passes through unscaled even with span 20000, and no output is judged.
                MeasurementResult result = module.Execute(Unknown);
                Assert.Equal(MeasurementStatus.Invalid, result.MeasurementStatus);
                Assert.Equal(Unknown, result.ScaledValue);
                Assert.Equal(MeasurementOutput.NONE, result.Output);
                // The last value is a marker, so there is nothing to preset from; the same holds
                // after the under-range marker below.
                Assert.False(module.PresetExecute());
                Assert.Equal(MeasurementStatus.RangeOver, module.Execute(int.MaxValue - 1).MeasurementStatus);
                Assert.Equal(MeasurementStatus.RangeUnder, module.Execute(int.MinValue + 1).MeasurementStatus);
                Assert.False(module.PresetExecute());
            }
        }

        [Fact]
        public void JudgesThreeOrFiveOutputs() {
            using(MeasurementModule module = Module()) {
                module.HH = 20000;
                module.LL = -20000;
                // With three outputs only HI and LO judge, so 30000 is HIGH although it is over
                // HH.
                Assert.Equal(MeasurementOutput.GO, module.Execute(0).Output);
                Assert.Equal(MeasurementOutput.HIGH, module.Execute(30000).Output);
                Assert.Equal(MeasurementOutput.LOW, module.Execute(-30000).Output);
                module.FiveOutEnabled = true;
                // With five outputs, HH and LL split the outer bands: 30000 is above HH, while
                // 15000 lies between HI and HH and stays HIGH.
                Assert.Equal(MeasurementOutput.HH, module.Execute(30000).Output);
                Assert.Equal(MeasurementOutput.HIGH, module.Execute(15000).Output);
                Assert.Equal(MeasurementOutput.LL, module.Execute(-30000).Output);
                Assert.Equal(MeasurementOutput.LOW, module.Execute(-15000).Output);
            }
        }

        [Fact]
        public void HysteresisHoldsTheOutputUntilResetOrPassed() {
            using(MeasurementModule module = Module()) {
                module.Hysteresis = 1000;
                // 10001 is over HI 10000, and with hysteresis 1000 HIGH is held until the value
                // falls below 9000: 9500 stays HIGH, 8999 returns to GO.
                Assert.Equal(MeasurementOutput.HIGH, module.Execute(10001).Output);
                Assert.Equal(MeasurementOutput.HIGH, module.Execute(9500).Output);
                Assert.Equal(MeasurementOutput.GO, module.Execute(8999).Output);
                // Coming from GO, 9500 is below HI and stays GO.
                Assert.Equal(MeasurementOutput.GO, module.Execute(9500).Output);
                Assert.Equal(MeasurementOutput.LOW, module.Execute(-10001).Output);
                module.ResetExecute();
                // Without the reset, -9500 would still be held LOW by the hysteresis band up to
                // -9000; ResetExecute clears it, so it is GO.
                Assert.Equal(MeasurementOutput.GO, module.Execute(-9500).Output);
            }
        }

        [Fact]
        public void InchConvertsMillimetresToInches() {
            using(MeasurementModule module = new MeasurementModule(true)) {
                Assert.True(module.IsInch);
                // 254000 becomes 100000 in inch mode, a factor of 2.54 between the two integer
                // scales.
                Assert.Equal(100000, module.Execute(254000).MeasurementValue);
            }
        }

        [Fact]
        public void CalcThresholdIsTheInverseOfTheScaling() {
            using(MeasurementModule module = Module()) {
                module.Span = 20000;
                module.Offset = 5000;
                module.IsReverse = true;
                module.Hysteresis = 2000;
                module.Preset = 0;
                module.Execute(1000);
                module.PresetExecute();
                // Maps HI, LO and the hysteresis back to raw device values through the span,
                // offset, reverse and preset set above.
                ThresholdValues device = module.CalcThreshold();

                // Because of reverse, the device LO yields the displayed HI of 10000 and the
                // device HI the displayed LO, yet the device HI is still the larger.
                Assert.Equal(10000, module.Execute(device.LO).MeasurementValue);
                Assert.Equal(-10000, module.Execute(device.HI).MeasurementValue);
                Assert.True(device.HI > device.LO);
                // Span 20000 doubles raw values, so the displayed hysteresis of 2000 is 1000 raw.
                Assert.Equal(1000, device.Hysteresis);
            }
        }
    }
}
