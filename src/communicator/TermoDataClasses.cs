/*
 * Holds the state of one thermocycler run and the logic that drives it. TermoCycler walks a list
 * of temperature stages loaded from configuration, holding each stage once the reading is within
 * 0.5 degrees and jumping back for repeats. TermoStat turns the target and current temperature
 * into timed heat and pause intervals from a PID-style power estimate, and decides when the cooler
 * runs. CmdData parses the device's name:value lines, and TempData is one timed sample.
 * TermoCyclerData bundles the thermostat, cycler, sample list and last sent heater state that the
 * form shares between its threads.
 */
using System;
using System.Collections.Generic;
using ArduinoLib;

namespace communicator
{
    /// <summary>
    /// termostat must be assigned before use. curvalue is the heater state last sent to the device,
    /// and stage is the last stage logged, starting at -1.
    /// </summary>
    public class TermoCyclerData
    {
        public TermoStat termostat;
        public TermoCycler cycler = new TermoCycler();
        public List<TempData> tempList = new List<TempData>();
        public bool curvalue = false;
        public int stage = -1;
        
        /// <summary>
        /// Measures the time since the last sample was appended.
        /// </summary>
        public TimerMicro lastValueTimer = new TimerMicro();
        public bool isOn = true;


    }

    /// <summary>
    /// One sample; the constructor stamps it with the current local time.
    /// </summary>
    public class TempData
    {
        public double temp;
        public DateTime date;
        public bool isCyclLine = false;
        public int cyclRound = 0;
        public TempData(double temp_)
        {
            temp = temp_;
            date = DateTime.Now;
        }
    }
    /// <summary>
    /// One received line: SetCmd stores it, and ParseCmd splits it into a name and an optional
    /// numeric value.
    /// </summary>
    public class CmdData
    {
        
        public double value = 0.0;
        public bool hasvalue = false;
        public string fullcmd = "";
        public string cmdname = "";

        public string info = "";

        public void SetCmd(string fullcmd_)
        {
            fullcmd = fullcmd_;

        }

        /// <summary>
        /// Resets every field first. One non-empty part becomes a name with no value. Two parts
        /// with a non-empty name give a name and a value, so "temp0:25,4" gives temp0 and 25.4. An
        /// empty name or more than one ':' leaves cmdname empty and hasvalue false.
        /// </summary>
        public void ParseCmd()
        {
            char[] tok={':'};
            string[] cmds=fullcmd.Split(tok);
            value = 0.0;
            hasvalue = false;
            cmdname = "";

            if (cmds.GetLength(0) == 1 && cmds[0] != "")
            {
                cmdname = cmds[0];
            }
            else if (cmds.GetLength(0) == 2 && cmds[0] != "")
            {
                cmdname = cmds[0];
                try
                {
                    // A ',' is replaced by '.' and the invariant culture reads it, so the device's
                    // decimal point is read right whatever the current culture.
                    value = Double.Parse(cmds[1].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    hasvalue = true;
                }
                catch
                {
                    // The parse exception is not kept as an inner exception, so callers see only
                    // this message; an empty value after the ':' also ends here.
                    throw new Exception("double parse error");
                }
            }
            
        }
    }




    /// <summary>
    /// One stage: a target temperature in degrees and a hold time in seconds. started and
    /// timerstarted track progress within the stage. When gotoindex is not -1, the stage jumps back
    /// there until cyclround reaches maxcyclround.
    /// </summary>
    public class CyclInfo
    {
        public bool started = false;

        public bool timerstarted = false;

        public int duration = 0;

        public int temperature = 0;

        public int gotoindex = -1;

        public int cyclround = 0;
        public int maxcyclround = 1;

        public CyclInfo(int temperature_, int duration_)
        {
            duration = duration_;
            temperature = temperature_;
        }
    }
    public class TermoCycler
    {

        /// <summary>
        /// Index of the active stage; -1 before StartCycler and after the last stage ends.
        /// </summary>
        private List<CyclInfo> cycl = new List<CyclInfo>();
        private int curcycl = -1;
        private bool complete = false;
        private TimerMicro timer = new TimerMicro();

        /// <summary>
        /// Reads stages under the keys "0", "1" and so on, stopping at the first missing key. A
        /// stage with a goto attribute must also have repeat. Stages are appended, so a second call
        /// on the same instance duplicates them.
        /// </summary>
        public void LoadSteps(Config pcrconfig)
        {
            int i=0;
            while(true)
            {
                
                string key = i.ToString();
                if (pcrconfig.ContainsKey(key) == false) return;
                
                CyclInfo c=new CyclInfo(pcrconfig.ParamInt(key,"temperature"), pcrconfig.ParamInt(key,"duration"));

                if (pcrconfig.ContainsAttribute(key, "goto")==true)
                {
                    c.gotoindex = pcrconfig.ParamInt(key, "goto");
                    c.maxcyclround = pcrconfig.ParamInt(key, "repeat");
                    c.cyclround = 0;
                }
                cycl.Add(c);
                
                i++;
            }
        }
        /// <summary>
        /// Restarts at stage 0 and clears every stage's repeat counter.
        /// </summary>
        public void StartCycler()
        {
            complete = false;
            curcycl = 0;
            foreach (CyclInfo c in cycl) c.cyclround = 0;
        }

        public bool IsComplete()
        {
            return complete;
        }

        public bool IsOn()
        {
            if (curcycl == -1) return false;
            return true;
        }

        public int GetStage()
        {
            if (curcycl == -1) return -1;
            return curcycl;
        }

        public int GetCyclRound()
        {
            if (curcycl == -1) return -1;
            return cycl[curcycl].cyclround;
        }


        public int StageCount()
        {
            return cycl.Count;
        }

        /// <summary>
        /// Called on each control pass with the current temperature. On entering a stage it
        /// requests that stage's target. The hold timer starts once the reading is within 0.5
        /// degrees. After duration seconds the stage jumps to gotoindex while rounds remain, or
        /// else advances. The ref outputs are left untouched when nothing changes.
        /// </summary>
        public void ControlCycler(double CurTemperature, ref bool needTempChange, ref double outTemperatureSet)
        {


            if (IsOn()==false || IsComplete()==true) return;

            if (cycl[curcycl].started == false)
            {
                cycl[curcycl].started = true;
                needTempChange = true;
                outTemperatureSet = cycl[curcycl].temperature;

            }

            
            if (cycl[curcycl].timerstarted == false && Math.Abs(CurTemperature - cycl[curcycl].temperature) <= 0.5)
            {
                timer.Start();
                cycl[curcycl].timerstarted = true;
            }

            if (cycl[curcycl].timerstarted == true && timer.GetMsInterval() >= cycl[curcycl].duration*1000)
            {
                cycl[curcycl].timerstarted = false;
                cycl[curcycl].started = false;
                // Example with goto 1 and repeat 30: completions 1 to 29 raise the counter and
                // jump back, and the 30th completion falls through to the next stage, so the loop
                // body runs 30 times.
                if (cycl[curcycl].gotoindex != -1) cycl[curcycl].cyclround++;

                if (cycl[curcycl].gotoindex != -1 && cycl[curcycl].cyclround < cycl[curcycl].maxcyclround)
                {
                    curcycl = cycl[curcycl].gotoindex;
                }
                else
                {

                    // Finishing the last stage ends the program: curcycl -1 makes IsOn false, so
                    // later calls return at once, and a target of 10 degrees is requested.
                    if (curcycl >= cycl.Count - 1)
                    {
                        curcycl = -1;
                        complete = true;
                        needTempChange = true;
                        outTemperatureSet = 10;
                    }
                    else
                    {

                        curcycl++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drives the heater in alternating HEATING intervals of heatms and PAUSE intervals of pausems,
    /// both measured by timer; their lengths come from CalcHeatPower multiplied by 600.
    /// </summary>
    public class TermoStat
    {
        public enum State
        {
            HEATING = 0,
            COOLING = 1,
            PAUSE = 2
        }

        protected double curTemperature = 25;
        protected double destTemperature = 25;
        protected bool heaterIsOn = false;
        protected bool coolerIsOn = false;
        

        protected State state=State.PAUSE;

        /// <summary>
        /// Initial interval lengths in milliseconds, replaced by Heat, Pause and SupportHeat.
        /// </summary>
        protected int heatms=2;
        protected int pausems = 1200;

        protected double tangent = 0;

        protected TimerMicro timer=new TimerMicro();
        protected TimerMicro cooltime=new TimerMicro();


        /// <summary>
        /// The proportional gain is PGAINHIGH for targets of 80 degrees or more and PGAINLOW below
        /// that. The constructor overwrites both, and dGain, from configuration; the integral
        /// settings keep these values.
        /// </summary>
        private double PGAINHIGH = 0.33; 
        private double PGAINLOW = 0.14;
        private double pGain = 0.33;

        private double iMax = 5.0;
        private double iMin = 0;
        private double iGain = 0.000070;
        private double iState = 0;


        private double dGain = 2.4;
        private double dState = 0;

        public TermoStat(Config config)
        {
            PGAINHIGH = config.ParamDouble("PGAINHIGH", "value");
            PGAINLOW = config.ParamDouble("PGAINLOW", "value");
            dGain = config.ParamDouble("dGain", "value");

        }


        public virtual void Init()
        {
            Pause();
        }


        public bool HeaterIsOn()
        {
            return heaterIsOn;
        }

        public bool CoolerIsOn()
        {
            return coolerIsOn;
        }

        public void SetTangent(double tangent_)
        {
            tangent = tangent_;
        }

        public void SetDestTemperature(double degree)
        {
            destTemperature = degree;
        }

        public double GetDestTemperature()
        {
            return destTemperature;
        }

        public void SetCurTemperature(double degree)
        {
            curTemperature = degree;
        }

        public double GetCurTemperature()
        {
            return curTemperature;
        }

        public void TurnCooler(bool ison)
        {
            coolerIsOn = ison;
        }

        /// <summary>
        /// Acts only when the current interval has run out. After heating it always pauses. After a
        /// pause it heats if below target; otherwise it tries a support pulse and, if none is due,
        /// decides the cooler and pauses again. The cooler flag is cleared first, so it lasts one
        /// pause unless Cool sets it again.
        /// </summary>
        public virtual void ControlTemperature(OtrLib.Common.Logger log)
        {
            if (IsTimeEnd() == false) return;


            coolerIsOn = false;

            if (state == State.HEATING)
            {
                Pause();
            }
            else
            {
                if (curTemperature >= destTemperature)
                {
                    bool by_tangent_mode_is_on = SupportHeat();
                    if (by_tangent_mode_is_on == false)
                    {
                        Cool();
                        Pause();
                    }
                }
                else
                {
                    Heat();
                    cooltime.Start();
                }
            }
        }

        public double CalcHeatPower()
        {
            double pTerm, iTerm, dTerm, error;

            if (destTemperature >= 80) pGain = PGAINHIGH; else pGain = PGAINLOW;

            error = destTemperature - curTemperature;
            pTerm = pGain * error;

            iState += error;
            if (iState > iMax) iState = iMax; else if (iState < iMin) iState = iMin;
            iTerm = iGain * iState;


            dTerm = dGain * (curTemperature - dState);

            dState = curTemperature;


            return (pTerm + iTerm - dTerm);
        }

        /// <summary>
        /// Heating time is the power times 600 ms, floored at 0 and capped. The cap is 580 ms for
        /// targets of 80 or more when over 8 degrees away, 130 ms when within 8, and 120 ms for
        /// targets below 80. For example, power 0.45 with a target of 95 and a reading of 90 gives
        /// 270 ms, capped to 130.
        /// </summary>
        protected virtual void Heat()
        {
            heaterIsOn = true;
            coolerIsOn = false;

            state = State.HEATING;
            double diff = destTemperature - curTemperature;

            double heatTime;

            double c=CalcHeatPower();
            c *= 600;

            heatTime = c;
            if (c <= 0) heatTime = 0;

            if (destTemperature >= 80)
            {
                if (diff > 8) //растянуто по времени
                {
                    if (c > 580) heatTime = 580;
                }
                else //местоположение – нагрев  
                {
                    if (c > 130) heatTime = 130;
                }

            }
            else
            {
                //условие для нагрева
                if (c > 120) heatTime = 120;

            }


            heatms = (int)heatTime;

            timer.Start();
        }

        /// <summary>
        /// Sets the cooler only when above target. For targets of 80 or more it needs more than 2
        /// degrees over. Below 80 it needs 0.3 over while still rising, or 4.5 over regardless.
        /// </summary>
        protected virtual void Cool()
        {
            double diff = destTemperature - curTemperature;
            coolerIsOn = false;
            
            if (diff > 0) return;

            if (destTemperature >= 80)
            {
                if (diff < -2) coolerIsOn = true;

            }
            else
            {
                if (diff < -0.3 && tangent > 0) coolerIsOn=true; else if (diff < -4.5) coolerIsOn = true;
            }
        }

        /// <summary>
        /// The pause shortens as demanded power grows. With p clamped to 1600, the pause is 50 +
        /// (1600-p)*0.25 ms, and p≤0 gives 400. For example, p=800 gives 250 ms and p=1600 gives
        /// 50.
        /// </summary>
        protected virtual void Pause()
        {
            heaterIsOn = false;
            state = State.PAUSE;

            double pauseTime;
            double p=CalcHeatPower();
            p *= 600;

            double minPauseTime = 50;
            double normalPauseTime = 400;
            double maxHeatPower = 1600;


            if (p <= 0) pauseTime = normalPauseTime;
            else
            {
                if (p > maxHeatPower) p = maxHeatPower;
                pauseTime = minPauseTime + ((maxHeatPower - p) * (normalPauseTime / maxHeatPower));
            }

            pausems = (int)pauseTime;


            timer.Start();
        }

        /// <summary>
        /// For targets of 80 or more, when the reading is at most 1 degree away and falling at 0.05
        /// degrees per second or faster, starts a 300 ms heating interval and returns true.
        /// Otherwise it clears the heater flag and returns false.
        /// </summary>
        protected virtual bool SupportHeat()
        {
            heaterIsOn = false;
            double diffABS = Math.Abs(destTemperature - curTemperature);
            int newheatms = 0;
            if (destTemperature >= 80)
            {
                //Если переобогрели на небольшую температуру менее 1 градуса и тангенс не положительный, то нужно дополнительно прогреть
                if (diffABS <= 1 && tangent <= -0.05)
                {
                    heaterIsOn = true;
                    newheatms = 300;
                }

            }

            if (heaterIsOn == true)
            { 
                coolerIsOn = false;
                state = State.HEATING;
                heatms = newheatms;
                timer.Start();
            }


            return heaterIsOn;
        }



        /// <summary>
        /// Only HEATING and PAUSE intervals are timed; in any other state this returns false.
        /// </summary>
        protected bool IsTimeEnd()
        { 

            if(state==State.HEATING && timer.GetMsInterval()>=heatms)return true; 
            if(state==State.PAUSE && timer.GetMsInterval()>=pausems)return true;
            
            return false;
        }
    }
}
