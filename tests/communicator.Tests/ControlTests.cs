/*
 * Unit tests for the communicator's device-line parser, thermostat, cycler and XML config reader.
 * Parse feeds a raw line through CmdData the way incoming device lines are read, and its values
 * then drive TermoStat and TermoCycler as readings would. The thermostat tests depend on pid.xml
 * being present where the tests run, and on real time passing between control calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using communicator;
using Xunit;

namespace communicator.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Runs the two steps in order, SetCmd then ParseCmd; the other tests and FormTests reuse
        /// it to build readings.
        /// </summary>
        internal static CmdData Parse(string line)
        {
            CmdData cmd = new CmdData();
            cmd.SetCmd(line);
            cmd.ParseCmd();
            return cmd;
        }

        static TermoStat PidFromFile()
        {
            // The one-argument Config is given a file name, so pid.xml must sit in the working
            // directory, and Init runs before any control call.
            TermoStat termostat = new TermoStat(new Config("pid.xml"));
            termostat.Init();
            return termostat;
        }

        [Theory]
        [InlineData("")]
        [InlineData("ru-RU")]
        public void DeviceLinesParseWhateverTheCulture(string culture)
        {
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // ru-RU uses a comma as its decimal separator, so "61.5" would misparse if parsing
            // followed the current culture; the empty name selects the invariant culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            try
            {
                CmdData cmd = Parse("temp0:61.5");
                Assert.Equal("temp0", cmd.cmdname);
                Assert.True(cmd.hasvalue);
                Assert.Equal(61.5, cmd.value);

                Assert.False(Parse("temp0").hasvalue);
                // A line with two colons yields an empty command name instead of throwing, while a
                // non-numeric value throws with the exact message checked below.
                Assert.Equal("", Parse("a:1:2").cmdname);
                Assert.Equal("double parse error", Assert.Throws<Exception>(() => Parse("temp0:hot")).Message);
            }
            finally
            {
                // Restored in finally so a failed assertion cannot leave the changed culture on
                // this thread for other tests.
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void ThermostatHeatsBelowSetpointOnceThePauseRunsOut()
        {
            TermoStat termostat = PidFromFile();
            termostat.SetCurTemperature(Parse("temp0:20.5").value);
            termostat.SetDestTemperature(55);

            // The first control call right after setup leaves the heater off; after a 450 ms wait
            // the same reading, 34.5 degrees below the setpoint, switches it on.
            termostat.ControlTemperature(null);
            Assert.False(termostat.HeaterIsOn());

            Thread.Sleep(450);
            termostat.ControlTemperature(null);
            Assert.True(termostat.HeaterIsOn());
            Assert.False(termostat.CoolerIsOn());
        }

        [Fact]
        public void ThermostatCoolsOnlyPastTheThreshold()
        {
            // Two separate thermostats so neither one's state affects the other: 4 degrees over
            // the setpoint must not cool, while 5 degrees over must cool and keep the heater off.
            TermoStat warm = PidFromFile(), hot = PidFromFile();
            warm.SetDestTemperature(55);
            warm.SetCurTemperature(Parse("temp0:59.0").value);
            hot.SetDestTemperature(55);
            hot.SetCurTemperature(Parse("temp0:60.0").value);

            Thread.Sleep(450);
            warm.ControlTemperature(null);
            hot.ControlTemperature(null);
            Assert.False(warm.CoolerIsOn());
            Assert.True(hot.CoolerIsOn());
            Assert.False(hot.HeaterIsOn());
        }

        [Fact]
        public void CyclerRunsStepsLoopsAndFinishesAtTen()
        {
            // The goto and repeat attributes on key 1 send the cycler back to key 0, and the zero
            // durations mean the expected setpoints below come from the readings alone, not from
            // waiting.
            TermoCycler cycler = new TermoCycler();
            cycler.LoadSteps(new Config("<c><add key='0' temperature='50' duration='0'/>" +
                "<add key='1' temperature='60' duration='0' goto='0' repeat='2'/>" +
                "<add key='3' temperature='70' duration='0'/></c>", true));
            Assert.Equal(2, cycler.StageCount());

            // A second run of the same cycler loops again as the first did.
            for (int run = 0; run < 2; run++)
            {
                cycler.StartCycler();
                var setpoints = new List<double>();
                // Readings are fed one per call; change reports whether set holds a new setpoint,
                // and the expected sequence 50, 60, 50, 60, then 10 shows one loop back to the
                // first step before the cycler finishes at 10.
                foreach (double reading in new[] { 20, 20, 49.4, 49.6, 49.6, 60, 50, 50, 60 })
                {
                    bool change = false;
                    double set = 0;
                    cycler.ControlCycler(reading, ref change, ref set);
                    if (change) setpoints.Add(set);
                }

                Assert.Equal(new double[] { 50, 60, 50, 60, 10 }, setpoints);
                Assert.True(cycler.IsComplete());
                Assert.False(cycler.IsOn());
                Assert.Equal(-1, cycler.GetStage());
            }
        }

        [Fact]
        public void ConfigReadsBothSeparatorsAndReportsMissingEntries()
        {
            // With true as the second argument, Config reads its first argument as XML text;
            // values written with a dot or with a comma both read back as 0.33.
            Config config = new Config("<c><add key='a' dot='0.33' comma='0,33' n='7'/></c>", true);
            Assert.Equal(0.33, config.ParamDouble("a", "dot"));
            Assert.Equal(0.33, config.ParamDouble("a", "comma"));
            Assert.Equal(7, config.ParamInt("a", "n"));
            Assert.False(config.ContainsKey("b"));
            Assert.False(config.ContainsAttribute("a", "goto"));
            // The Param getters throw KeyNotFoundException for a missing key or attribute, while
            // ContainsKey and ContainsAttribute report them as false; a duplicate key already
            // fails in the constructor.
            Assert.Throws<KeyNotFoundException>(() => config.ParamDouble("b", "dot"));
            Assert.Throws<KeyNotFoundException>(() => config.ParamString("a", "goto"));
            Assert.Throws<ArgumentException>(() => new Config("<c><add key='a'/><add key='a'/></c>", true));
        }
    }
}
