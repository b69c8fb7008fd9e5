/*
 * Sets one motor duty on a MaxFlcCalculator, runs calc_max_flc for one thyristor and heatsink
 * model, then prints the FLC and the figures that the run leaves on the calculator. The duty
 * properties must be set first, because CalculateOffTime reads StartFrequency and the search uses
 * the whole duty. The heatsink rises, power and IEC text are read only after the search.
 */
using System;
using StarterCalculations;

namespace MaxFlc
{
    /// <summary>
    /// Finds the maximum FLC of one starter model for one motor duty and prints what the library gives.
    /// </summary>
    class Program
    {
        static void Main()
        {
            MaxFlcCalculator calculator = new MaxFlcCalculator();

            // motor duty: 10 starts per hour at 3.5 x FLC, 50% on
            calculator.StartFrequency = 10;
            calculator.StartRatio = 3.5;
            calculator.StartTime = 10;
            calculator.StopTime = 5;
            calculator.RunTime = 165;
            calculator.AmbientTemp = 40;
            calculator.Altitude = 1000;
            // Each start gets 3600 / 10 = 360 s of the hour, and half of that, 180 s, is off time,
            // which matches the 10 + 5 + 165 s on time.
            calculator.OffTime = calculator.CalculateOffTime(50, calculator.StartFrequency);

            // starter model: thyristor and heatsink data
            double flc = calculator.calc_max_flc(initialFLC: 0, vto: 0.9, rt: 0.0015, rthjc: 0.12, rthch: 0.04,
                                                 av_current: 0, rms_current: 400, rthha: 0.25, mass: 1.5, tj: 125,
                                                 max_current: 300, check_max_current: true, adjust_ratio: 1);

            Console.WriteLine("Off time:         " + calculator.OffTime + " s");
            Console.WriteLine("Max FLC:          " + flc.ToString("F1") + " A");
            Console.WriteLine("Heatsink off:     " + calculator.HsOffTemp.ToString("F1") + " K above ambient");
            Console.WriteLine("Heatsink start:   " + calculator.HsStartTemp.ToString("F1") + " K above ambient");
            Console.WriteLine("Heatsink run:     " + calculator.HsRunTemp.ToString("F1") + " K above ambient");
            Console.WriteLine("Heatsink stop:    " + calculator.HsStopTemp.ToString("F1") + " K above ambient");
            // The argument is added after the computed dissipation has been scaled by 1.1.
            Console.WriteLine("Power dissipated: " + calculator.GetPowerResult(15) + " W");
            Console.WriteLine("IEC rating:       " + calculator.GetIECResult(flc));
        }
    }
}
