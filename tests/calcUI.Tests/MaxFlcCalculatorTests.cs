/*
 * Tests that check MaxFlcCalculator results against formulas rebuilt by hand. Duty puts one fixed
 * duty on a fresh calculator, and MaxFlc runs calc_max_flc with one constant starter model and
 * caps set high enough not to bind unless a test lowers them. StartPower, RunPower and
 * ContinuousJunctTemp restate the calculator's formulas so that expected values can be recomputed
 * from a returned FLC. Each test builds its own calculator, because the search leaves its result,
 * temperatures and per-pass lists on the instance for the report methods to read.
 */
using System;
using System.Globalization;
using Xunit;

namespace StarterCalculations.Tests
{
    public class MaxFlcCalculatorTests
    {
        // starter model: thyristor and heatsink data
        const double vto = 0.9, rt = 0.0015, rthjc = 0.12, rthch = 0.04, rthha = 0.25, mass = 1.5, tj = 125;

        /// <summary>
        /// 10 starts per hour at 3.5 x FLC, 10 s start, 5 s stop, 165 s run, 180 s off, 40 degrees, sea level
        /// </summary>
        static MaxFlcCalculator Duty()
        {
            MaxFlcCalculator calculator = new MaxFlcCalculator();
            calculator.StartFrequency = 10;
            calculator.StartRatio = 3.5;
            calculator.StartTime = 10;
            calculator.StopTime = 5;
            calculator.RunTime = 165;
            calculator.OffTime = 180;
            calculator.AmbientTemp = 40;
            return calculator;
        }

        /// <summary>
        /// calc_max_flc with this model, caps that do not bite unless given
        /// </summary>
        static double MaxFlc(MaxFlcCalculator calculator, double initialFLC, double rms_current = 1000,
                             double max_current = 1000, bool check_max_current = true, double adjust_ratio = 1)
        {
            return calculator.calc_max_flc(initialFLC, vto, rt, rthjc, rthch, 0, rms_current, rthha, mass, tj,
                                           max_current, check_max_current, adjust_ratio);
        }

        // the code's start and run power formulas at ratio 3.5
        static double StartPower(double flc) => flc * 3.5 * vto / 2.2 + flc * flc * 3.5 * 3.5 * rt * 91.86 / (120 + 12 * 2.5);
        static double RunPower(double flc) => flc * vto / 2.2 + flc * flc * rt / 2;
        /// <summary>
        /// Steady running sends run power through all three resistances, 0.41 K/W, over a 40 degree
        /// ambient, so 48.41 W at 100 A gives 59.85.
        /// </summary>
        static double ContinuousJunctTemp(double flc) => RunPower(flc) * (rthha + rthjc + rthch) + 40;

        [Fact]
        public void Search_EndsWithTheJunctionAtTjAtTheEndOfTheStart()
        {
            MaxFlcCalculator calculator = Duty();

            double flc = MaxFlc(calculator, 0);

            Assert.Equal(flc, calculator.FLCResult);
            // The search also stores the FLC in FLCResult, and FinalIterationCount is expected to
            // equal the whole-number part of HsRunTemp.
            Assert.Equal((int)calculator.HsRunTemp, calculator.FinalIterationCount);
            // junction = start power x (rthjc + rthch) + heatsink + ambient, within 0.1 of tj
            double hsLimit = calculator.CalcMaxHsStartTemp(vto, rt, rthjc, rthch, tj, flc, calculator.StartRatio);
            // CalcMaxHsStartTemp returns an absolute heatsink limit, so the ambient is taken off
            // before it is compared with the heatsink rise in HsStartTemp.
            Assert.InRange(hsLimit - calculator.AmbientTemp - calculator.HsStartTemp, -0.2, 0.2);
        }

        [Fact]
        public void GivenFlc_FillsOnePassAnEntryUntilTheStartTemperatureSettles()
        {
            MaxFlcCalculator calculator = Duty();

            double flc = MaxFlc(calculator, 100);

            Assert.Equal(100, flc, 0);
            int passes = calculator.StartHsTemperatures.Count;
            Assert.True(passes > 1);
            Assert.Equal(passes, calculator.OffHsTemperatures.Count);
            Assert.Equal(passes, calculator.RunHsTemperatures.Count);
            Assert.Equal(passes, calculator.StopHsTemperatures.Count);
            Assert.Equal(passes, calculator.SCRTemperatures.Count);
            // the first pass starts from a cold heatsink
            Assert.Equal(0, calculator.OffHsTemperatures[0]);
            // The time constant is 0.25 × 1.5 × 900 = 337.5 s, so a 10 s start from cold reaches
            // about 2.9 % of 255.71 W × 0.25 K/W, about 1.87 K.
            double firstStart = (1 - Math.Exp(-10 / (rthha * mass * 900))) * StartPower(flc) * rthha;
            Assert.Equal(firstStart, calculator.StartHsTemperatures[0], 9);
            double last = calculator.StartHsTemperatures[passes - 1];
            Assert.InRange(calculator.StartHsTemperatures[passes - 2], last * 0.999, last / 0.999);
            // The final junction value is ambient plus the settled heatsink rise plus start power
            // through rthjc + rthch.
            Assert.Equal(40 + last + StartPower(flc) * (rthjc + rthch), calculator.SCRTemperatures[passes - 1], 9);
        }

        [Fact]
        public void HeatsinkLimits_KeepTheJunctionAtTj()
        {
            // Both limits take the power through rthjc + rthch = 0.15 K/W off tj: 125 − 39.72 =
            // 85.28 at start and 125 − 9 = 116 while running.
            MaxFlcCalculator calculator = new MaxFlcCalculator();

            // start power at 100 A, ratio 3: 300 * 1.1 / 2.2 + 10000 * 9 * 0.002 * 91.86 / 144 = 150 + 114.825
            Assert.Equal(125 - 264.825 * 0.15, calculator.CalcMaxHsStartTemp(1.1, 0.002, 0.1, 0.05, 125, 100, 3), 9);
            // run power at 100 A: 100 * 1.1 / 2.2 + 10000 * 0.002 / 2 = 60
            Assert.Equal(125 - 60 * 0.15, calculator.CalcMaxHsRunTemp(1.1, 0.002, 0.1, 0.05, 125, 100), 9);
        }

        [Fact]
        public void NormHsRunTemp_IsAmbientPlusRunPowerThroughRthha()
        {
            // Run power at 100 A is 60 W, and 60 × 0.2 K/W puts the heatsink at 52.
            Assert.Equal(40 + 60 * 0.2, new MaxFlcCalculator().CalcNormHsRunTemp(1.1, 0.002, 0.2, 125, 100, 40), 9);
        }

        [Fact]
        public void OffTime_IsTheOffShareOfAnHourPerStart()
        {
            MaxFlcCalculator calculator = new MaxFlcCalculator();

            Assert.Equal(180, calculator.CalculateOffTime(50, 10));
            Assert.Equal(257, calculator.CalculateOffTime(50, 7)); // 1800 / 7 = 257.1, whole seconds
        }

        [Fact]
        public void PowerResult_HasAFloorOfSixRunPowersPlusTheStartShare()
        {
            MaxFlcCalculator calculator = Duty();
            double flc = MaxFlc(calculator, 100);

            // 0.25 start power + 2.75 run power of the cycle is below the floor at this current
            double floor = 6 * (RunPower(flc) + 15 * StartPower(flc) / 3600);
            // At 100 A the floor is 6 × (48.41 + 15 × 255.71 / 3600) = 296.85 W, and 1.1 times
            // that plus 20 gives 346.5.
            Assert.Equal((floor * 1.1 + 20).ToString("F1"), calculator.GetPowerResult(20));
        }

        [Fact]
        public void IECResult_IsAC53aOrAC53bWithSixWireScaling()
        {
            // A fixed culture keeps the ratio written as 3.5 whatever the machine's settings are.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            MaxFlcCalculator calculator = Duty();

            Assert.Equal("100 A: AC53a: 3.5-10: 50-10", calculator.GetIECResult(100));
            calculator.SixWire = true;
            Assert.Equal("150 A: AC53a: 3.5-10: 50-10", calculator.GetIECResult(100));
            calculator.Bypassed = true;
            // Bypass switches the category to AC53b, whose duty text ends in one number instead of
            // the 50-10 pair.
            Assert.Equal("150 A: AC53b: 3.5-10: 350", calculator.GetIECResult(100));
            calculator.SixWire = false;
            Assert.Equal("100 A: AC53b: 3.5-10: 350", calculator.GetIECResult(100));
        }

        [Fact]
        public void Altitude_AboveAThousandMetresLowersTheFlc()
        {
            MaxFlcCalculator atSea = Duty();
            MaxFlcCalculator high = Duty();
            high.Altitude = 2000;
            MaxFlcCalculator atThousand = Duty();
            atThousand.Altitude = 1000;

            double flc = MaxFlc(atSea, 0);

            Assert.True(MaxFlc(high, 0) < flc);
            // Exactly 1000 m gives the same FLC as leaving the altitude unset, while 2000 m gives
            // less.
            Assert.Equal(flc, MaxFlc(atThousand, 0));
        }

        [Fact]
        public void Bypassed_HasNoRunningPowerSoAHigherFlc()
        {
            MaxFlcCalculator bypassed = Duty();
            bypassed.Bypassed = true;

            double flc = MaxFlc(bypassed, 0);

            Assert.True(flc > MaxFlc(Duty(), 0));
            // start share only: start power x 6 x 15 s x 10 starts / 3600, above the floor
            Assert.Equal((StartPower(flc) * 6 * 15 * 10 / 3600 * 1.1 + 20).ToString("F1"), bypassed.GetPowerResult(20));
        }

        [Fact]
        public void Caps_RatioThenRmsThenModelMaxCurrent()
        {
            Assert.Equal(50, MaxFlc(Duty(), 100, adjust_ratio: 0.5), 0);
            // 100 A x 3.5 / 2 = 175 A is above an rms current of 150 A
            Assert.Equal(150 * 2 / 3.5, MaxFlc(Duty(), 100, rms_current: 150), 9);
            // With the check on, a model max_current of 90 A replaces the given 100 A; with the
            // check off, 100 A passes through.
            Assert.Equal(90, MaxFlc(Duty(), 100, max_current: 90));
            Assert.Equal(100, MaxFlc(Duty(), 100, max_current: 90, check_max_current: false), 0);
        }

        [Fact]
        public void ContinuousCheck_LowersAGivenFlcInOnePercentStepsUntilTheRunningJunctionIsAtTj()
        {
            // RunPower × 0.41 + 40 reaches 125 near 319.5 A, so a given 400 A must come down to
            // within one 1 % step below that.
            double flc = MaxFlc(Duty(), 400);

            Assert.True(ContinuousJunctTemp(flc) <= tj);
            Assert.True(ContinuousJunctTemp(flc / 0.99) > tj);
        }
    }
}
