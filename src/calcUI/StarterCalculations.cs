using System;
using System.Collections.Generic;



namespace StarterCalculations
{
    /// <summary>
    /// Max FLC value calculation tool
    /// </summary>
    public class MaxFlcCalculator
    {
        // inputs
        #region inputs


        /// <summary>
        /// Starting frequency in times per hour
        /// </summary>
        private double start_freq;

        /// <summary>
        /// Starting frequency in times per hour
        /// </summary>
        public double StartFrequency
        {
            get { return start_freq; }
            set { start_freq = value; }
        }

        /// <summary>
        /// Full voltage motor start current (I motor)
        /// </summary>
        private double start_current;

        /// <summary>
        /// Full voltage motor start current (I motor)
        /// </summary>
        public double StartCurrent
        {
            get { return start_current; }
            set { start_current = value; }
        }

        /// <summary>
        /// Start current as a ratio relative to full load current (I motor / I full load)
        /// </summary>
        private double start_ratio;

        /// <summary>
        /// Start current as a ratio relative to full load current (I motor / I full load)
        /// </summary>
        public double StartRatio
        {
            get { return start_ratio; }
            set { start_ratio = value; }
        }

        /// <summary>
        /// Starting time in seconds
        /// </summary>
        private double start_time;

        /// <summary>
        /// Starting time in seconds
        /// </summary>
        public double StartTime
        {
            get { return start_time; }
            set { start_time = value; }
        }

        /// <summary>
        /// Stopping time in seconds
        /// </summary>
        private double stop_time;

        /// <summary>
        /// Stopping time in seconds
        /// </summary>
        public double StopTime
        {
            get { return stop_time; }
            set { stop_time = value; }
        }

        /// <summary>
        /// Time off in secounds
        /// </summary>
        private double off_time;

        /// <summary>
        /// Time off in secounds
        /// </summary>
        public double OffTime
        {
            get { return off_time; }
            set { off_time = value; }
        }

        /// <summary>
        /// Running time in secounds
        /// </summary>
        private double run_time;

        /// <summary>
        /// Running time in secounds
        /// </summary>
        public double RunTime
        {
            get { return run_time; }
            set { run_time = value; }
        }

        /// <summary>
        /// Ambient Temperature in degrees celsius
        /// </summary>
        private double amb_temp;

        /// <summary>
        /// Ambient Temperature in degrees celsius
        /// </summary>
        public double AmbientTemp
        {
            get { return amb_temp; }
            set { amb_temp = value; }
        }

        /// <summary>
        /// Model has triangle sixwire feature
        /// </summary>
        private bool sixWire;

        /// <summary>
        /// Model has triangle sixwire feature
        /// </summary>
        public bool SixWire
        {
            get { return sixWire; }
            set { sixWire = value; }
        }

        /// <summary>
        /// Model has electrical bypass feature
        /// </summary>
        private bool bypassed;

        /// <summary>
        /// Model has electrical bypass feature
        /// </summary>
        public bool Bypassed
        {
            get { return bypassed; }
            set { bypassed = value; }
        }

        /// <summary>
        /// Operational altitude in meters
        /// </summary>
        private double altitude;

        /// <summary>
        /// (US & IEC) Operational altitude in meters
        /// </summary>
        public double Altitude
        {
            get { return altitude; }
            set { altitude = value; }
        }


        #endregion

        // outputs
        #region outputs

        private double hsOffTemp;

        public double HsOffTemp
        {
            get { return hsOffTemp; }
        }

        private double hsStartTemp;

        public double HsStartTemp
        {
            get { return hsStartTemp; }
        }

        private double hsRunTemp;

        public double HsRunTemp
        {
            get { return hsRunTemp; }
        }

        private double hsStopTemp;

        public double HsStopTemp
        {
            get { return hsStopTemp; }
        }

        private double full_load_I;

        public double FLCResult
        {
            get { return full_load_I; }
        }


        /// <summary>
        /// whole part of the last calculated running heatsink temperature
        /// </summary>
        private int finalIterationCount;

        /// <summary>
        /// whole part of the last calculated running heatsink temperature
        /// </summary>
        public double FinalIterationCount
        {
            get { return finalIterationCount; }
        }

        /// <summary>
        /// heatsink temperature list for last model. calculcated off temperature in degrees celsius
        /// </summary>
        private List<double> offHsTemperatures;

        /// <summary>
        /// heatsink temperature list for last model. calculcated off temperature in degrees celsius
        /// </summary>
        public List<double> OffHsTemperatures
        {
            get { return offHsTemperatures; }
        }

        /// <summary>
        /// heatsink temperature list for last model. calculcated net heatsink temperature starting
        /// </summary>
        private List<double> startHsTemperatures;

        /// <summary>
        /// heatsink temperature list for last model. calculcated net heatsink temperature starting
        /// </summary>
        public List<double> StartHsTemperatures
        {
            get { return startHsTemperatures; }
        }

        /// <summary>
        /// heatsink temperature list for last model. calculcated net heatsink temperature stopping
        /// </summary>
        private List<double> stopHsTemperatures;

        /// <summary>
        /// heatsink temperature list for last model. calculcated net heatsink temperature stopping
        /// </summary>
        public List<double> StopHsTemperatures
        {
            get { return stopHsTemperatures; }
        }

        /// <summary>
        /// heatsink temperature list for last model. calculcated net heatsink temperature running
        /// </summary>
        private List<double> runHsTemperatures;

        /// <summary>
        /// heatsink temperature list for last model. calculcated net heatsink temperature running
        /// </summary>
        public List<double> RunHsTemperatures
        {
            get { return runHsTemperatures; }
        }


        /// <summary>
        /// SCR temperature list for last model.
        /// </summary>
        private List<double> scrTemperatures;

        /// <summary>
        /// SCR temperature list for last model.
        /// </summary>
        public List<double> SCRTemperatures
        {
            get { return scrTemperatures; }
        }

        /// <summary>
        /// starter power expenditure when motor is starting
        /// </summary>
        private double power_start;

        /// <summary>
        /// starter power expenditure when motor is running
        /// </summary>
        private double power_run;

        /// <summary>
        /// last motor start heatsink temperature
        /// </summary>
        private double last_hsStartTemp;

        /// <summary>
        /// last motor stop heatsink temperature
        /// </summary>
        private double last_hsStopTemp;

        /// <summary>
        /// internal junction temperaure of scr
        /// </summary>
        private double junct_temp;

        /// <summary>
        /// temperatures on heatsink. value changes with motor state
        /// </summary>
        private double hs_temp;


        #endregion

        /// <summary>
        /// create instance
        /// </summary>
        public MaxFlcCalculator()
        {

        }

        /// <summary>
        ///  Calculates maximum full load current allowed for selected model.
        /// </summary>
        /// <param name="initialFLC">starting point for iteration calculation</param>
        /// <param name="vto">voltage drop in soft state</param>
        /// <param name="rt">impedance value</param>
        /// <param name="rthjc">heatsink to scr internal junction thermal resistance</param>
        /// <param name="rthch">heatsinkt to scr case thermal resistance</param>
        /// <param name="av_current">average motor current. for us is 85% of FLC. result I1</param>
        /// <param name="rms_current">hot RMS current of the scr. test</param>
        /// <param name="rthha">heatsink ambient thermal resistance</param>
        /// <param name="mass">mass value of heatsink. used in rthha correction calculations.</param>
        /// <param name="tj">junction temperature in degrees celsius</param>
        /// <param name="max_current">Model's maximum rms current</param>
        /// <param name="check_max_current">check max current. if calculated value is greater than model max current init to model current</param>
        /// <param name="adjust_ratio">adjustment rate to increase calculated result</param>
        public double calc_max_flc(double initialFLC, double vto, double rt, double rthjc, double rthch, double av_current,
                                     double rms_current, double rthha, double mass, double tj, double max_current,
                                     bool check_max_current, double adjust_ratio)
        {
            hsOffTemp = 0;
            hsStartTemp = 0;
            hsRunTemp = 0;
            hsStopTemp = 0;

            last_hsStartTemp = 0;
            last_hsStopTemp = 0;

            hs_temp = 0;
            junct_temp = 0;
            power_start = 0;
            power_run = 0;

            double calculatedRthha = CheckRthha(rthha);

            // With initialFLC > 0 and tj above 1, the first pass still steps the current by +0.101
            // before evaluating, because junct_temp starts at 0.
            full_load_I = initialFLC;
            // A positive initialFLC means a single evaluation: the lists are rebuilt and filled,
            // and the outer loop exits after one pass. Otherwise the lists keep the previous run's
            // contents, or stay null before any such run.
            if (initialFLC > 0)
            {
                offHsTemperatures = new List<double>();
                startHsTemperatures = new List<double>();
                stopHsTemperatures = new List<double>();
                runHsTemperatures = new List<double>();
                scrTemperatures = new List<double>();
            }

            //calculated max flc for given model
            double searchSteps = 0;

            finalIterationCount = 0;

            do
            {
                // Step size depends on distance from tj. Below tj-1 both increments apply (+0.101
                // A per step). Between tj-1 and tj-0.1 the step is +0.001 A. Above tj+0.1 the step
                // is -1 A. Inside ±0.1 the current is left unchanged.
                if (junct_temp < tj - 1)
                    full_load_I += 0.1;
                if (junct_temp < tj - 0.1)
                    full_load_I += 0.001;
                if (junct_temp > tj + 0.1)
                    full_load_I--;

                power_start = calc_start_power(vto, rt);
                power_run = calc_run_power(vto, rt);


                hsStartTemp = 0;
                // Zeroing the stop temperature makes the first simulated cycle start from a
                // heatsink with no rise over ambient.
                hsStopTemp = 0;

                finalIterationCount = 0;
                do
                {
                    // The order off → start → run → stop must stay: each phase starts from the
                    // temperature the one before it ended at. Off reads the previous cycle's stop
                    // value.
                    hsOffTemp = CalcHsOffTemp(calculatedRthha, mass);
                    last_hsStartTemp = hsStartTemp;
                    hsStartTemp = CalcHsStartTemp(calculatedRthha, mass);
                    hsRunTemp = CalcHsRunTemp(calculatedRthha, mass);
                    last_hsStopTemp = hsStopTemp;
                    hsStopTemp = CalcHsStopTemp(calculatedRthha, mass);

                    // Truncates toward zero, e.g. 57.9 → 57.
                    finalIterationCount = (int)hsRunTemp;

                    //calc start heatsink && junction temperature
                    if (initialFLC > 0)
                    {
                        offHsTemperatures.Add(hsOffTemp);
                        startHsTemperatures.Add(hsStartTemp);
                        stopHsTemperatures.Add(hsStopTemp);
                        runHsTemperatures.Add(hsRunTemp);
                        // calc_start_junct_temp reads the hs_temp field, so it must be set first.
                        hs_temp = hsStartTemp;
                        junct_temp = calc_start_junct_temp(rthjc, rthch);

                        scrTemperatures.Add(junct_temp);

                    }

                }
                // Repeats whole duty cycles until the start heatsink temperature changes by under
                // 0.1% from the previous cycle, so the result is the repeating cyclic state. For
                // example, 50.00 then 50.04 stops, since 49.99 < 50.00 < 50.09. Because
                // last_hsStartTemp begins at 0, at least two cycles run unless the start
                // temperature is itself zero.
                while (((Math.Abs(last_hsStartTemp) < Math.Abs((hsStartTemp * 0.999))) ||
                      (Math.Abs(last_hsStartTemp) > Math.Abs((hsStartTemp / 0.999)))));

                if (initialFLC > 0)
                    break;

                // Caps the search at 9,000,000 steps. After this break the adjustment, checks and
                // caps below still apply to whatever current was reached.
                if (++searchSteps > 9000000) break;




                //calc start junction temperature
                hs_temp = hsStartTemp;
                junct_temp = calc_start_junct_temp(rthjc, rthch);
            } while ((Math.Abs(junct_temp) < Math.Abs((tj - 0.1))) ||
                     (Math.Abs(junct_temp) > Math.Abs((tj + 0.1))));


            //adjust flc ratio
            full_load_I *= adjust_ratio;


            //control operations in case user break. dont create a problem for the end user.
            check_continuous_current(vto, rt, tj, calculatedRthha, rthjc, rthch);
            check_rms_current(rms_current, av_current);

            if (check_max_current == true)
            {
                if (max_current < full_load_I)
                    full_load_I = max_current;
            }

            //calculate power
            power_start = calc_start_power(vto, rt);
            power_run = calc_run_power(vto, rt);

            return full_load_I;
        }

        private double CheckRthha(double rthha)
        {
            double calculatedValue = rthha;

            // Altitude bands multiply rthha. At 1000 m or below the value is unchanged. For
            // example, 0.1 at 2200 m becomes 0.12578.
            if (altitude >= 5500)
                calculatedValue = calculatedValue * 1.9277;
            if ((altitude >= 5000) && (altitude < 5500))
                calculatedValue = calculatedValue * 1.9277f;
            if ((altitude >= 4500) && (altitude < 5000))
                calculatedValue = calculatedValue * 1.747f;
            if ((altitude >= 4000) && (altitude < 4500))
                calculatedValue = calculatedValue * 1.6011f;
            if ((altitude >= 3500) && (altitude < 4000))
                calculatedValue = calculatedValue * 1.48f;
            if ((altitude >= 3000) && (altitude < 3500))
                calculatedValue = calculatedValue * 1.379f;
            if ((altitude >= 2500) && (altitude < 3000))
                calculatedValue = calculatedValue * 1.2924f;
            if ((altitude >= 2000) && (altitude < 2500))
                calculatedValue = calculatedValue * 1.2578f;
            if ((altitude >= 1500) && (altitude < 2000))
                calculatedValue = calculatedValue * 1.1528f;
            if ((altitude > 1000) && (altitude < 1500))
                calculatedValue = calculatedValue * 1.0957f;

            return calculatedValue;
        }


        /// <summary>
        /// calculate starting power
        /// </summary>
        /// <param name="vto">voltage drop in soft state</param>
        /// <param name="rt">impedance value</param>
        /// <returns>start power</returns>
        private double calc_start_power(double vto, double rt)
        {
            // Start current is full_load_I × start_ratio. The divisor of the second term grows
            // with the ratio, e.g. ratio 3 gives 120 + 24 = 144.
            return (((full_load_I * start_ratio) * vto) / 2.2) + ((((full_load_I * full_load_I) * start_ratio) * start_ratio) * rt * 91.86) / (120 + (12 * (start_ratio - 1)));
        }

        /// <summary>
        /// calculate running power
        /// </summary>
        /// <param name="vto">voltage drop in soft state</param>
        /// <param name="rt">impedance value</param>
        /// <returns>run power</returns>
        private double calc_run_power(double vto, double rt)
        {

            if (bypassed == false)
                return (((full_load_I * vto) / 2.2) + (((full_load_I * full_load_I) * rt) / 2));
            else
                return 0;
        }

        /// <summary>
        /// calculate starting junction temperature
        /// </summary>
        /// <param name="rthjc">heatsink to scr internal junction thermal resistance</param>
        /// <param name="rthch">heatsinkt to scr case thermal resistance</param>
        private double calc_start_junct_temp(double rthjc, double rthch)
        {
            // Heatsink temperatures here are rises over ambient; ambient is added only at this
            // point.
            return power_start * rthjc + power_start * rthch + hs_temp + amb_temp;
        }


        /// <summary>
        /// calculate heatsink temperature at the end of off state
        /// </summary>
        /// <param name="rthha">heatsink ambient thermal resistance</param>
        /// <param name="mass">mass value of heatsink. used in rthha correction calculations.</param>
        private double CalcHsOffTemp(double rthha, double mass)
        {
            //mass düzeltmesi yapılmıyor
            return hsStopTemp * Math.Exp(-this.off_time / (rthha * mass * 900));
        }

        /// <summary>
        /// calculate heatsink temperature at the end of start state
        /// </summary>
        /// <param name="rthha">heatsink ambient thermal resistance</param>
        /// <param name="mass">mass value of heatsink. used in rthha correction calculations.</param>
        private double CalcHsStartTemp(double rthha, double mass)
        {
            // First-order step toward the steady rise P·rthha with time constant rthha·mass·900 s.
            // For example, rthha 0.2 and mass 5 give τ = 900 s, so after 900 s about 63% of the
            // gap is closed. rthha and mass must be nonzero.
            return hsOffTemp + (1-Math.Exp(-this.start_time / (rthha * mass * 900))) * (power_start * rthha - hsOffTemp);
        }

        /// <summary>
        /// calculate heatsink temperature at the end of run state
        /// </summary>
        /// <param name="rthha">heatsink ambient thermal resistance</param>
        /// <param name="mass">mass value of heatsink. used in rthha correction calculations.</param>
        private double CalcHsRunTemp(double rthha, double mass)
        {
            return (hsStartTemp + (1 - Math.Exp(-this.run_time / (rthha * mass * 900))) * (power_run * rthha - hsStartTemp));
        }

        /// <summary>
        /// calculate heatsink temperature after the stop state
        /// </summary>
        /// <param name="rthha">heatsink ambient thermal resistance</param>
        /// <param name="mass">mass value of heatsink. used in rthha correction calculations.</param>
        private double CalcHsStopTemp(double rthha, double mass)
        {
            // The stop phase is heated with the start power, not the run power.
            return (hsRunTemp + (1 - Math.Exp(-this.stop_time / (rthha * mass * 900))) * (power_start * rthha - hsRunTemp));
        }


        /// <summary>
        /// Calculate heatsink temperature at starting state
        /// </summary>
        /// <param name="vto">voltage drop in soft state</param>
        /// <param name="rt">impedance value</param>
        /// <param name="rthjc">heatsink to scr internal junction thermal resistance</param>
        /// <param name="rthch">heatsinkt to scr case thermal resistance</param>
        /// <param name="tj">junction temperature in degrees celsius</param>
        /// <param name="maxFLC">maximum value for full load current</param>
        public double CalcMaxHsStartTemp(double vto, double rt, double rthjc, double rthch, double tj, double maxFLC, double start_ratio)
        {
            // Same expression as calc_start_power, taking the current and ratio as arguments; the
            // two must change together.
            double start_power = maxFLC * start_ratio * vto / 2.2 + maxFLC * maxFLC * start_ratio * start_ratio * rt * 91.86 / (120 + 12 * (start_ratio - 1));
            // Allowed heatsink temperature is tj minus the drop across junction-to-case and
            // case-to-heatsink at start power.
            return tj - start_power * (rthjc + rthch);
        }


        /// <summary>
        /// Calculate heatsink temperature at running state
        /// </summary>
        /// <param name="vto">voltage drop in soft state</param>
        /// <param name="rt">impedance value</param>
        /// <param name="rthjc">heatsink to scr internal junction thermal resistance</param>
        /// <param name="rthch">heatsinkt to scr case thermal resistance</param>
        /// <param name="tj">junction temperature in degrees celsius</param>
        /// <param name="maxFLC">maximum value for full load current</param>
        public double CalcMaxHsRunTemp(double vto, double rt, double rthjc, double rthch, double tj, double maxFLC)
        {
            double run_power = (maxFLC * vto) / 2.2 + maxFLC * maxFLC * rt / 2;
            return tj - (run_power * (rthjc + rthch));
        }


        /// <summary>
        /// calculate heatsink temperature for US operations
        /// </summary>
        /// <param name="vto">voltage drop in soft state</param>
        /// <param name="rt">impedance value</param>
        /// <param name="tj">junction temperature in degrees celsius</param>
        /// <param name="maxFLC">maximum value for full load current</param>
        /// <param name="amb_temp">ambient temperature in degrees celsius</param>
        public double CalcNormHsRunTemp(double vto, double rt, double rthha, double tj, double maxFLC, double amb_temp)
        {
            double run_power = (maxFLC * vto) / 2.2 + maxFLC * maxFLC * rt / 2;
            // Unlike the two methods above, this returns the absolute steady heatsink temperature,
            // ambient included.
            return amb_temp + (run_power * rthha);
        }


        /// <summary>
        /// Controls the junction temperature on continuous use. Changes full bypass current value for desired junction temperature.
        /// </summary>
        /// <param name="vto">voltage drop in soft state</param>
        /// <param name="rt">impedance value</param>
        /// <param name="tj">junction temperature in degrees celsius</param>
        /// <param name="rthha">heatsink ambient thermal resistance</param>
        /// <param name="rthjc">heatsink to scr internal junction thermal resistance</param>
        /// <param name="rthch">heatsinkt to scr case thermal resistance</param>
        /// <returns>new temp value</returns>
        private double check_continuous_current(double vto, double rt, double tj, double rthha, double rthjc, double rthch)
        {
            double temp;

            do
            {
                power_run = calc_run_power(vto, rt);
                temp = power_run * (rthha + rthjc + rthch) + amb_temp;

                // Lowers the current by 1% per pass, e.g. 100 → 99 → 98.01, until the steady
                // running junction estimate is below tj + 0.1.
                if (temp > tj)
                    full_load_I *= 0.99;

            } while (!(temp < tj + 0.1));
            //run power check
            return full_load_I;
        }


        /// <summary>
        /// Calculates off time in seconds from the duty cycle and the starting frequency.
        /// </summary>
        /// <param name="dutyCycle">cycle on</param>
        /// <param name="startFreq">starting frequency per hour</param>
        public int CalculateOffTime(int dutyCycle, double startFreq)
        {
            double cycleHourConverter = dutyCycle / 100d;
            // Off seconds per start over one hour, truncated toward zero. For example, 50% duty
            // and 10 starts/h give (3600 − 1800) / 10 = 180. startFreq must be nonzero.
            return (int)((3600 - (3600 * cycleHourConverter)) / startFreq);
        }


        /// <summary>
        /// Control RMS current
        /// </summary>
        /// <param name="rms_current">max allowed rms cur rent for scr model</param>
        /// <param name="av_current">average  current value. for us =  0.85 * FLc</param>
        private void check_rms_current(double rms_current, double av_current)
        {
            // Keeps full_load_I × start_ratio / 2 at or below rms_current. For example, rms 300
            // and ratio 3.5 cap the current at 171.4 A.
            if ((((full_load_I * start_ratio) / 2) > rms_current))
                full_load_I = (rms_current * 2) / start_ratio;
        }


        #region Get Results

        /// <param name="modelPd">calculate modelDissipation value</param>
        /// <returns>calculated power dissipiation watt</returns>
        public string GetPowerResult(double modelPd)
        {
            //watt
            double powerExpenditure = power_start * 6 * (start_time + stop_time) * start_freq / 3600;
            // Hour-weighted average: start and stop seconds use start power, the remaining non-off
            // seconds use run power.
            powerExpenditure += power_run * 6 * (3600D - start_freq * (start_time + stop_time) - start_freq * off_time) / 3600D;

            // Lower bound on the average. For example, start 100 W, run 20 W, start 10 s, stop 5
            // s, 10 starts/h and off 200 s give 73.3 W. The bound raises that to 122.5 W, then
            // ×1.1 gives 134.75 W plus modelPd.
            if (powerExpenditure < 6D * (power_run + (start_time + stop_time) * power_start /3600D))
                powerExpenditure = 6D * (power_run + (start_time + stop_time) * power_start / 3600D);

            powerExpenditure = powerExpenditure * 1.1 + modelPd;

            // Formatted with one decimal in the current culture.
            return powerExpenditure.ToString("F1");
        }

        public string GetIECResult(double FLCresult)
        {
            string result = null;

            if (!bypassed) // 6 wire yada normal bypass
            {
                if (sixWire) //6 wire yeri
                {
                    // Six-wire scales the current by 3/2 around a 0.5 offset, e.g. 100 → 150.25 →
                    // "150". The duty figure is integer-divided: off 180 s at 10 starts/h gives
                    // 1800 / 36 = 50.
                    result = (((FLCresult + 0.5) * 3 / 2) - 0.5).ToString("F0") + " A: AC53a: " + start_ratio.ToString("F1") + "-" + start_time + ": " + (int)(3600D - off_time * start_freq) / 36 + "-" + start_freq;     
                }
                else
                {
                    result = FLCresult.ToString("F0") + " A: AC53a: " + start_ratio.ToString("F1") + "-" + start_time + ": " + (int)(3600D - off_time * start_freq) / 36 + "-" + start_freq;
                }
            }
            else // bypass
            {
                if (sixWire) // 6 wire yeri
                {
                    // Bypass reports seconds per start cycle minus the start time, e.g. 10
                    // starts/h and 10 s start give 350.
                    result = (((FLCresult + 0.5) * 3 / 2) - 0.5).ToString("F0") + " A: AC53b: " + start_ratio.ToString("F1") + "-" + start_time + ": " + (int)((3600) / start_freq - start_time);
                    
                }
                else
                {
                    result = FLCresult.ToString("F0") + " A: AC53b: " + start_ratio.ToString("F1") + "-" + start_time + ": " + (int)((3600) / start_freq - start_time);
                }
            }

            return result;
        }

        #endregion
    }
}
