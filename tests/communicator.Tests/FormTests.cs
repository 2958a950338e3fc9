/*
 * Tests that drive a Form1 without showing it, reading its private fields and calling its private
 * event handlers by reflection. Each test builds its own form, feeds it readings or clicks through
 * Raise, then checks its state, the log text box, or the pixels its paint handler draws into an
 * off-screen bitmap. Painting also triggers the stage logging and the temperature alarm, as
 * several tests below rely on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using communicator;
using Xunit;

namespace communicator.Tests
{
    // Form1 wires its buttons and events to private handlers; these tests call them as the window's events would.
    public class FormTests
    {
        /// <summary>
        /// Matches private instance members, which is how each helper below reaches Form1's fields
        /// and handlers.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        static T Field<T>(Form1 form, string name)
        {
            // GetField returns null for a wrong name, so a renamed field surfaces here as a
            // NullReferenceException.
            return (T)typeof(Form1).GetField(name, Private).GetValue(form);
        }

        static void Raise(Form1 form, string handler, EventArgs args)
        {
            // Handlers take a sender and args, so the form itself is passed as sender; an
            // exception thrown inside the handler arrives wrapped in a TargetInvocationException.
            typeof(Form1).GetMethod(handler, Private).Invoke(form, new object[] { form, args });
        }

        static Bitmap Paint(Form1 form)
        {
            // 1010 by 700 pixels, the same area that is passed as the clip rectangle.
            Bitmap bitmap = new Bitmap(1010, 700);
            using (Graphics g = Graphics.FromImage(bitmap))
                Raise(form, "Form1_Paint", new PaintEventArgs(g, new Rectangle(0, 0, 1010, 700)));
            return bitmap;
        }

        static int BluePixels(Form1 form)
        {
            using (Bitmap bitmap = Paint(form))
            {
                int blue = 0;
                for (int x = 0; x < bitmap.Width; x++)
                    for (int y = 0; y < bitmap.Height; y++)
                        if (bitmap.GetPixel(x, y).ToArgb() == Color.Blue.ToArgb()) blue++;
                return blue;
            }
        }

        static string Log(Form1 form)
        {
            return Field<TextBox>(form, "inputtext").Text;
        }

        [Fact]
        public void StartReadsConfigsAndListsPorts()
        {
            using (Form1 form = new Form1())
            {
                // The port list must match exactly what the system reports when the form is
                // constructed.
                Assert.Equal(SerialPort.GetPortNames(), Field<ComboBox>(form, "PortName").Items.Cast<string>());
                TermoCyclerData device = Field<TermoCyclerData>(form, "device");
                Assert.NotNull(device.termostat);
                Assert.Equal(2, device.tempList.Count);
            }
        }

        [Fact]
        public void ReadingsArePlottedOncePerSecond()
        {
            using (Form1 form = new Form1())
            {
                List<TempData> temps = Field<TermoCyclerData>(form, "device").tempList;
                // Calls arrive as the background reader's progress reports would, each carrying a
                // parsed CmdData as its user state.
                Raise(form, "ReceiveWorkerThread_ProgressChanged", new ProgressChangedEventArgs(0, ControlTests.Parse("temp0:50.5")));
                Raise(form, "ReceiveWorkerThread_ProgressChanged", new ProgressChangedEventArgs(0, ControlTests.Parse("temp0:40")));
                Assert.Equal(new[] { 25.3, 50.5 }, temps.Select(t => t.temp));

                // The 40 sent right after 50.5 is not stored; after a one-second pause the same
                // reading is appended.
                Thread.Sleep(1000);
                Raise(form, "ReceiveWorkerThread_ProgressChanged", new ProgressChangedEventArgs(0, ControlTests.Parse("temp0:40")));
                Assert.Equal(new[] { 25.3, 50.5, 40 }, temps.Select(t => t.temp));
            }
        }

        [Fact]
        public void CyclOnLoadsPcrStepsAndCyclEndStopsStepping()
        {
            using (Form1 form = new Form1())
            {
                // Starting the cycle loads the step file, and the number of steps found appears in
                // the log.
                Raise(form, "buttonCyclStart_Click", EventArgs.Empty);
                TermoCyclerData device = Field<TermoCyclerData>(form, "device");
                Assert.Contains("Steps found:5", Log(form));
                Assert.True(device.cycler.IsOn());
                Assert.True(Field<bool>(form, "cyclon"));

                // The current stage appears in the log only after a paint.
                Paint(form).Dispose();
                Assert.Contains("Stage:0", Log(form));

                Raise(form, "buttonCyclEnd_Click", EventArgs.Empty);
                Assert.False(Field<bool>(form, "cyclon"));
            }
        }

        [Fact]
        public void DeviceOffAndClosingStopControl()
        {
            using (Form1 off = new Form1(), closing = new Form1())
            {
                Raise(off, "buttonOff_Click", EventArgs.Empty);
                Assert.False(Field<bool>(off, "deviceon"));
                Assert.Contains("Device 0 is OFF", Log(off));

                // Closing the window must switch the device off, just as the Off button does.
                Raise(closing, "Form1_FormClosing", new FormClosingEventArgs(CloseReason.UserClosing, false));
                Assert.False(Field<bool>(closing, "deviceon"));
            }
        }

        [Theory]
        [InlineData(98.0, true)]
        [InlineData(0.5, true)]
        [InlineData(97.9, false)]
        public void AlarmSwitchesTheDeviceOff(double latest, bool alarm)
        {
            using (Form1 form = new Form1())
            {
                List<TempData> temps = Field<TermoCyclerData>(form, "device").tempList;
                // Eight readings of 50 and then the tested one; the cases put the high trip point
                // between 97.9 and 98.0, and show that a very low reading such as 0.5 trips as
                // well.
                for (int i = 0; i < 8; i++) temps.Add(new TempData(50));
                temps.Add(new TempData(latest));
                Paint(form).Dispose();
                Assert.True(temps.Count > 10);
                Assert.Equal(!alarm, Field<bool>(form, "deviceon"));
            }
        }

        [Fact]
        public void ScrollBarMovesThePlotStart()
        {
            using (Form1 form = new Form1())
            {
                // A scroll value of 2 moves the plot start so that no blue trace is drawn at all.
                Assert.True(BluePixels(form) > 0);
                Field<HScrollBar>(form, "hscroll").Value = 2;
                Assert.Equal(0, BluePixels(form));
            }
        }

        [Fact]
        public void TangentIsDegreesPerSecondOverTwoSamples()
        {
            using (Form1 form = new Form1())
            {
                DateTime start = DateTime.Now;
                var temps = new List<TempData>();
                foreach (double t in new[] { 59.0, 60.0, 60.6, 61.2 })
                    temps.Add(new TempData(t) { date = start.AddSeconds(1.2 * temps.Count) });

                // With only three samples the tangent comes out as 0, and the four-sample result
                // is compared to six decimal places.
                Assert.Equal(0, form.CalcTangent(temps.GetRange(0, 3)));
                Assert.Equal(0.5, form.CalcTangent(temps), 6);
            }
        }
    }
}
