/*
 * Measures wall-clock time elapsed since the last Start call, read from DateTime.Now ticks.
 */
using System;

namespace ArduinoLib
{
    public class TimerMicro
    {
        private long start, end;

        public void Start()
        {
            start = DateTime.Now.Ticks;
        }

        public double GetMsInterval()
        {
            end = DateTime.Now.Ticks;
            // A tick is 100 ns, so 25000 ticks give 2.5 ms.
            return (end - start) / 10000.0;
        }

        public double GetMicroInterval()
        {
            end = DateTime.Now.Ticks;
            return (end - start) / 10.0;
        }
    }
}
