/*
 * Provides a window that drives a thermocycler over a serial port at 38400 baud. Start opens the
 * selected port and launches a background worker that reads newline-terminated lines from the
 * device and parses each into a CmdData. Under deviceLock, the worker feeds temp0 readings to the
 * thermostat, steps the cycler and runs a control pass, writing heater and cooler commands back to
 * the port. Each parsed line goes to ProgressChanged on the UI thread, which keeps tempList at
 * about one sample per second and repaints. Paint draws the temperature grid, the curve and the
 * current readings, and switches the device off when a reading leaves the allowed range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using ArduinoLib;
using OtrLib.Common;
using System.IO;

namespace communicator
{
    public partial class Form1 : Form
    {
        private System.Windows.Forms.TextBox inputtext;
        /// <summary>
        /// Its DoWork loop performs every read from the port, and its progress reports carry each
        /// parsed CmdData to the UI thread.
        /// </summary>
        private System.ComponentModel.BackgroundWorker ReceiveWorkerThread;
        private System.Windows.Forms.Button buttonStart;
        /// <summary>
        /// Its Value is the tempList index where the plotted curve starts.
        /// </summary>
        private System.Windows.Forms.HScrollBar hscroll;
        private System.Windows.Forms.Button buttonOff;
        private System.Windows.Forms.Button buttonCyclStart;
        private System.Windows.Forms.Button buttonCyclEnd;
        /// <summary>
        /// These two buttons have no click handler; Paint colours them red and blue while the
        /// thermostat's heater or cooler flag is set, and white otherwise.
        /// </summary>
        private System.Windows.Forms.Button buttonHeatImage;
        private System.Windows.Forms.Button buttonCoolImage;
        private System.Windows.Forms.ComboBox PortName;

        // <summary>
        // Освободить все используемые ресурсы.
        // </summary>
        // <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            // The serial port is not among components; FormClosing closes it instead.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.inputtext = new System.Windows.Forms.TextBox();
            this.ReceiveWorkerThread = new System.ComponentModel.BackgroundWorker();
            this.buttonStart = new System.Windows.Forms.Button();
            this.hscroll = new System.Windows.Forms.HScrollBar();
            this.buttonOff = new System.Windows.Forms.Button();
            this.buttonCyclStart = new System.Windows.Forms.Button();
            this.buttonCyclEnd = new System.Windows.Forms.Button();
            this.buttonHeatImage = new System.Windows.Forms.Button();
            this.buttonCoolImage = new System.Windows.Forms.Button();
            this.PortName = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // inputtext
            // 
            this.inputtext.Location = new System.Drawing.Point(-1, 48);
            this.inputtext.Multiline = true;
            this.inputtext.Name = "inputtext";
            this.inputtext.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.inputtext.Size = new System.Drawing.Size(198, 307);
            this.inputtext.TabIndex = 2;
            // 
            // ReceiveWorkerThread
            // 
            this.ReceiveWorkerThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ReceiveWorkerThread_DoWork);
            this.ReceiveWorkerThread.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.ReceiveWorkerThread_ProgressChanged);
            // 
            // buttonStart
            // 
            this.buttonStart.Location = new System.Drawing.Point(190, 1);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(75, 23);
            this.buttonStart.TabIndex = 3;
            this.buttonStart.Text = "start";
            this.buttonStart.UseVisualStyleBackColor = true;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // hscroll
            // 
            this.hscroll.LargeChange = 20;
            this.hscroll.Location = new System.Drawing.Point(-1, 27);
            this.hscroll.Maximum = 20000;
            this.hscroll.Name = "hscroll";
            this.hscroll.Size = new System.Drawing.Size(797, 15);
            this.hscroll.SmallChange = 2;
            this.hscroll.TabIndex = 5;
            this.hscroll.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hscroll_Scroll);
            // 
            // buttonOff
            // 
            this.buttonOff.Location = new System.Drawing.Point(290, 1);
            this.buttonOff.Name = "buttonOff";
            this.buttonOff.Size = new System.Drawing.Size(72, 23);
            this.buttonOff.TabIndex = 7;
            this.buttonOff.Text = "Device Off";
            this.buttonOff.UseVisualStyleBackColor = true;
            this.buttonOff.Click += new System.EventHandler(this.buttonOff_Click);
            // 
            // buttonCyclStart
            // 
            this.buttonCyclStart.Location = new System.Drawing.Point(-1, 361);
            this.buttonCyclStart.Name = "buttonCyclStart";
            this.buttonCyclStart.Size = new System.Drawing.Size(75, 23);
            this.buttonCyclStart.TabIndex = 10;
            this.buttonCyclStart.Text = "Cycl On";
            this.buttonCyclStart.UseVisualStyleBackColor = true;
            this.buttonCyclStart.Click += new System.EventHandler(this.buttonCyclStart_Click);
            // 
            // buttonCyclEnd
            // 
            this.buttonCyclEnd.Location = new System.Drawing.Point(92, 361);
            this.buttonCyclEnd.Name = "buttonCyclEnd";
            this.buttonCyclEnd.Size = new System.Drawing.Size(75, 23);
            this.buttonCyclEnd.TabIndex = 11;
            this.buttonCyclEnd.Text = "Cycl End";
            this.buttonCyclEnd.UseVisualStyleBackColor = true;
            this.buttonCyclEnd.Click += new System.EventHandler(this.buttonCyclEnd_Click);
            // 
            // buttonHeatImage
            // 
            this.buttonHeatImage.Location = new System.Drawing.Point(44, 401);
            this.buttonHeatImage.Name = "buttonHeatImage";
            this.buttonHeatImage.Size = new System.Drawing.Size(30, 23);
            this.buttonHeatImage.TabIndex = 27;
            this.buttonHeatImage.UseVisualStyleBackColor = true;
            // 
            // buttonCoolImage
            // 
            this.buttonCoolImage.Location = new System.Drawing.Point(93, 401);
            this.buttonCoolImage.Name = "buttonCoolImage";
            this.buttonCoolImage.Size = new System.Drawing.Size(30, 23);
            this.buttonCoolImage.TabIndex = 28;
            this.buttonCoolImage.UseVisualStyleBackColor = true;
            // 
            // PortName
            // 
            this.PortName.FormattingEnabled = true;
            this.PortName.Location = new System.Drawing.Point(5, 3);
            this.PortName.Name = "PortName";
            this.PortName.Size = new System.Drawing.Size(179, 21);
            this.PortName.TabIndex = 29;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1010, 632);
            this.Controls.Add(this.PortName);
            this.Controls.Add(this.buttonCoolImage);
            this.Controls.Add(this.buttonHeatImage);
            this.Controls.Add(this.buttonCyclEnd);
            this.Controls.Add(this.buttonCyclStart);
            this.Controls.Add(this.buttonOff);
            this.Controls.Add(this.hscroll);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.inputtext);
            this.DoubleBuffered = true;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        /// <summary>
        /// Null until Start opens it; while it stays null the worker loop reads nothing.
        /// </summary>
        private System.IO.Ports.SerialPort port = null;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Sequence number appended to heater and cooler commands; the worker increments it after
        /// each such write.
        /// </summary>
        private int cmdnum = 0;
        /// <summary>
        /// Set by Cycl On and cleared by Cycl End; while true, each control pass lets the cycler
        /// choose the target temperature.
        /// </summary>
        bool cyclon = false;
        TermoCyclerData device;
        Config pcrconfig,pidconfig;
        /// <summary>
        /// Cleared by Device Off and on closing; while false the worker only forwards received
        /// lines to the UI and runs no control pass.
        /// </summary>
        private bool deviceon = true;

        /// <summary>
        /// Latest slope in degrees per second from CalcTangent; the worker writes it and Paint
        /// shows it.
        /// </summary>
        public double ftangent = 0;

        //"\r\n" не используется - \n возникает в COM порте при чтении ReadLine, поэтому чтобы команды не сливались "\r\n" уберем
        string nl="\n";

        /// <summary>
        /// Set only when Start opens a port; FormClosing sends heater-off and closes the port only
        /// when it is true.
        /// </summary>
        bool deviceFound = false;

        // Held by the worker for each control pass and by Device Off, so their port writes do not
        // interleave; it also guards tempList between the worker's slope and the UI's updates.
        private readonly object deviceLock = new object();


        /// <summary>
        /// Loads cycler steps from pcr.xml and controller gains from pid.xml in the application
        /// directory. Builds the thermostat in its pause state and seeds tempList with two samples
        /// so Paint has data before the device reports. Finally lists the COM ports and selects the
        /// first.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            cmdnum = 0;
            string dir = ApplicationPath.directory;
            pcrconfig = new Config(Path.Combine(dir, "pcr.xml"));
            pidconfig = new Config(Path.Combine(dir, "pid.xml"));
            device = new TermoCyclerData();
            device.isOn = true;

            device.termostat = new TermoStat(pidconfig);
            // Init calls Pause, which computes the first pause length and starts the thermostat's
            // interval timer.
            device.termostat.Init();
            device.tempList.Add(new TempData(25.3));
            device.tempList.Add(new TempData(24.6));
            
            // Starts the one-second sampling interval that ProgressChanged measures.
            device.lastValueTimer.Start();

            // get available comport
            foreach (string comport in SerialPort.GetPortNames())
            {
                PortName.Items.Add(comport);
            }
            if (PortName.Items.Count > 0) PortName.SelectedIndex = 0;



        }

        /// <summary>
        /// With 2, 350 samples span 700 pixels of the curve.
        /// </summary>
        private int xZoom = 2;  // во сколько раз увеличиваем точность по X

        /// <summary>
        /// Scrolling moves the first drawn sample, so the form is repainted.
        /// </summary>
        private void hscroll_Scroll(object sender, ScrollEventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Stops further control passes and sends devicereset0 and heatoff0 without a sequence
        /// number. Paint also calls this with null arguments when a reading leaves the allowed
        /// range.
        /// </summary>
        private void buttonOff_Click(object sender, EventArgs e)
        {
            lock (deviceLock)
            {
                deviceon = false;
                if (port != null && port.IsOpen)
                {
                    // Under the lock the worker's control pass has either finished or will see
                    // deviceon false, so no heater command follows the reset and heater-off.
                    port.Write("devicereset0" + nl);
                    port.Write("heatoff0" + nl);
                }
            }
            // The message is written even when no port is open.
            inputtext.Text += "Device 0 is OFF" + Environment.NewLine;
        }

        /// <summary>
        /// Index of the first tempList entry Paint draws.
        /// </summary>
        private int GetTempStartPos()
        {
            return hscroll.Value;
        }

        /// <summary>
        /// Slope between the newest sample and the one two places before it, in degrees per second.
        /// For example, samples of 25.0 and 27.0 taken two seconds apart give 1.0. With fewer than
        /// four samples it returns 0.
        /// </summary>
        public double CalcTangent(List<TempData> temp)
        {
            if (temp.Count >= 4)
            {
                double diff2 = temp[temp.Count - 1].temp - temp[temp.Count - 3].temp;
                TimeSpan diffdate = temp[temp.Count-1].date - temp[temp.Count-3].date;
                return diff2 / diffdate.TotalSeconds;
            }
            return 0;
        }

        #region Events

        /// <summary>
        /// PortName.Text is used as typed or selected. If Open throws, the exception leaves the
        /// handler before the worker is started.
        /// </summary>
        private void buttonStart_Click(object sender, EventArgs e)
        {

            //выбираем com порт доступный и открываем

            // A second press keeps the port that is already open.
            if (System.IO.Ports.SerialPort.GetPortNames().GetLength(0) > 0 && (port == null || port.IsOpen == false))
            {
                port = new System.IO.Ports.SerialPort(PortName.Text, 38400);
                port.Open();
                deviceFound = true;
                inputtext.Text += "COM port connected" + Environment.NewLine;
            }

            // A second start press leaves the running worker as it is.
            device.lastValueTimer.Start();
            // Must be set before RunWorkerAsync, or ReportProgress in the worker throws.
            ReceiveWorkerThread.WorkerReportsProgress = true;
            if (ReceiveWorkerThread.IsBusy == false) ReceiveWorkerThread.RunWorkerAsync();

        }

        /// <summary>
        /// Replaces the cycler with a fresh one loaded from pcr.xml, so Cycl On restarts the
        /// program from stage 0 with every repeat counter cleared.
        /// </summary>
        private void buttonCyclStart_Click(object sender, EventArgs e)
        {
            inputtext.Text += "Cycler is ON" + Environment.NewLine;
            device.cycler = new TermoCycler();
            device.cycler.LoadSteps(pcrconfig);
            inputtext.Text += "Steps found:"+device.cycler.StageCount().ToString() + Environment.NewLine;

            device.cycler.StartCycler();
            cyclon = true;
        }
        

        /// <summary>
        /// Only stops the worker from stepping the cycler; the thermostat keeps holding the last
        /// target temperature.
        /// </summary>
        private void buttonCyclEnd_Click(object sender, EventArgs e)
        {
            inputtext.Text += "Cycler is OFF" + Environment.NewLine;
            cyclon = false;
        }

        /// <summary>
        /// Loops for the life of the worker. For each line in the port's input it parses the
        /// command and updates the thermostat's current temperature from a temp0 value. Then, under
        /// deviceLock, it either just reports the command (device off) or steps the cycler,
        /// recomputes the slope, runs the thermostat, writes cooler and heater commands and
        /// reports.
        /// </summary>
        private void ReceiveWorkerThread_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            while (true)
            {
                if (port != null)
                {
                    
                        while (port.BytesToRead > 0)
                        {
                            CmdData cmd = new CmdData();
                            // ReadLine waits for a \n; a value that ParseCmd cannot read throws
                            // and ends the DoWork loop.
                            cmd.SetCmd(port.ReadLine());
                            cmd.ParseCmd();
                            if (cmd.cmdname == "temp0" && cmd.hasvalue)
                            {
                                device.termostat.SetCurTemperature(cmd.value);
                            }


                            lock (deviceLock)
                            {
                                if (deviceon == false)
                                {
                                    ReceiveWorkerThread.ReportProgress(0, cmd);
                                }
                                else
                                {
                                    if (cyclon == true)
                                    {
                                        double temp = 0;
                                        bool needTempChange = false;
                                        // ControlCycler sets needTempChange only when a stage
                                        // starts or the program ends, so the target changes only
                                        // at those moments.
                                        device.cycler.ControlCycler(device.termostat.GetCurTemperature(), ref needTempChange, ref temp);
                                        if (needTempChange == true) device.termostat.SetDestTemperature(temp);
                                    }


                                    // tempList is read under deviceLock because ProgressChanged
                                    // changes it under the same lock.
                                    ftangent = CalcTangent(device.tempList);
                                    device.termostat.SetTangent(ftangent);
                                    // ControlTemperature acts only when the current heat or pause
                                    // interval has elapsed, so most passes leave the heater and
                                    // cooler flags unchanged.
                                    device.termostat.ControlTemperature(null);
                                    bool newvalue = device.termostat.HeaterIsOn();

                                    // cool0 is sent on every pass while the cooler flag is set,
                                    // not only when it changes.
                                    if (device.termostat.CoolerIsOn()) { port.Write("cool0" + cmdnum.ToString() + nl); cmdnum++; }

                                    cmd.info = "";

                                    if (device.isOn == false) newvalue = false;
                                
                                    // Heater commands go out only when the state changes, tracked
                                    // in device.curvalue; cmd.info records On or Off for that
                                    // line.
                                    if (device.curvalue != newvalue)
                                    {
                                        if (newvalue == true){ port.Write("heaton0 " + cmdnum.ToString() + nl); cmdnum++; cmd.info = "On"; }
                                        else { cmd.info = "Off"; port.Write("heatoff0 " + cmdnum.ToString() + nl); cmdnum++; }
                                    }
                                    device.curvalue = newvalue;



                                    ReceiveWorkerThread.ReportProgress(0, cmd);
                                }
                            }
                    }

                    // After the input is drained, the loop pauses 5 ms before polling BytesToRead
                    // again.
                    System.Threading.Thread.Sleep(5);
                }

            }
        }




        /// <summary>
        /// Runs on the UI thread. A temp0 reading becomes a new sample once at least 1000 ms have
        /// passed since the last append. Within that second it only replaces the last sample, and
        /// its time, when the new value is higher, so each sample holds the peak of its interval.
        /// For example, readings of 50.1, 50.4 and 50.2 within one second leave 50.4.
        /// </summary>
        private void ReceiveWorkerThread_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {

            CmdData cmd = (CmdData)e.UserState;
            lock (deviceLock)
            {
                if (cmd.cmdname == "temp0" && cmd.hasvalue)
                {
                    if (device.lastValueTimer.GetMsInterval() >= 1000)
                    {
                        device.tempList.Add(new TempData(cmd.value));
                        device.lastValueTimer.Start();
                    }
                    else
                    {
                        if (device.tempList.Count > 0 && device.tempList[device.tempList.Count - 1].temp < cmd.value)
                        {
                            device.tempList[device.tempList.Count - 1].temp = cmd.value;
                            device.tempList[device.tempList.Count - 1].date = DateTime.Now;
                        }
                    }
                }
            }
            // Repaints after every reported line, including lines that are not temperatures.
            Invalidate();
        }



        /// <summary>
        /// If a port was opened, sends heatoff0 twice, a second apart, then disposes the worker and
        /// closes the port; the UI thread is blocked for those two seconds.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            deviceon = false;

            
            if (deviceFound)
            {
                System.Threading.Thread.Sleep(1000);
                port.Write("heatoff0"+nl);
                System.Threading.Thread.Sleep(1000);
                port.Write("heatoff0"+nl);


                ReceiveWorkerThread.Dispose();
                port.Close();
            }
        }

        #endregion





        
        /// <summary>
        /// Besides drawing, updates the indicator colours, logs stage changes to the text box and
        /// acts as the range guard. Once there are more than ten samples, a newest reading of 98 or
        /// more, or below 1, plays the notify sound, switches the device off if it is still on and
        /// blocks for 700 ms.
        /// </summary>
        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            if (device.tempList==null || device.tempList.Count == 0) return;
            if (device.termostat.HeaterIsOn()) this.buttonHeatImage.BackColor = Color.Red; else this.buttonHeatImage.BackColor = Color.White;
            if (device.termostat.CoolerIsOn()) this.buttonCoolImage.BackColor = Color.Blue; else this.buttonCoolImage.BackColor = Color.White;

            if (device.tempList.Count > 10)
            {
                double r = device.tempList[device.tempList.Count - 1].temp;
                if (r>=98.0 || r < 1.0)
                {
                    System.Media.SoundPlayer player = new System.Media.SoundPlayer(Path.Combine(Application.StartupPath, "xpnotify.wav"));
                    player.Play();
                    if (deviceon == true) buttonOff_Click(null,null);
                    System.Threading.Thread.Sleep(700);
                }
            }

            // Plot layout: zero degrees sits at y=680 and each degree is deltay=5 pixels, so 20
            // degrees is drawn at y=580 and 120 at y=80. divx places a time label every 20
            // samples, and divy puts those labels at the 15-degree line.
            int graph_step = 1;
            int gnumset = 5;
            
            int divx = 20;
            int divy = 15;

            int zerox = 220;
            int zeroy = 680;

            int deltay = 5;

            int linewidth = 1;
            
            

            Graphics g = e.Graphics;
            Pen[] lineDataPen = new Pen[1];
            Pen gridPen = new Pen(Color.LightGreen, 1);
            gridPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            Brush scaleBrush = System.Drawing.Brushes.Red;

            Brush[] gBrush = new Brush[1];
            Brush imageRectBrush = System.Drawing.Brushes.White;

            Font scaleFont = new Font(FontFamily.GenericSansSerif, 8);
            Font bigFont = new Font(FontFamily.GenericSansSerif, 22, FontStyle.Bold);

            lineDataPen[0] = new Pen(Color.Blue, linewidth);
            gBrush[0] = System.Drawing.Brushes.Red;

            // Clears a 700-pixel white square from x=200, y=50 before each redraw.
            g.FillRectangle(imageRectBrush, zerox-20, 50, 700, 700);

            //Scale

            int scalePointSize = 4; //размер точки, для Scale
            // Grid lines every 5 degrees from 20 to 120, each labelled at its left end.
            for (int tempdegree = 20; tempdegree <= 120; tempdegree += gnumset)
            {
                int x1 = zerox - 20;
                int y1 = zeroy - tempdegree * deltay;

                int x2 = zerox + 700;
                int y2 = zeroy - tempdegree * deltay;

                g.DrawLine(gridPen, x1, y1, x2, y2);
                g.DrawString(tempdegree.ToString(), scaleFont, scaleBrush, x1, y1);

            }




            // GetStage is -1 before the program starts and after it ends, so those transitions are
            // logged too.
            if (device.stage != device.cycler.GetStage())
            {
                device.stage = device.cycler.GetStage();
                inputtext.Text += "Stage:" + device.stage.ToString() + Environment.NewLine;

                // GetCyclRound is -1 only when no stage is active.
                if (device.cycler.GetCyclRound() != -1)
                inputtext.Text += "Cycl:" + device.cycler.GetCyclRound().ToString() + Environment.NewLine;
            }

            // Graph Temperature
            double prevTemperature = 0;
            int graphsnum = 0;

            int takeTempPos = GetTempStartPos();
            // Draws from the scroll position to the newest sample; a scroll value past the end
            // draws nothing.
            for (int j = takeTempPos; j < device.tempList.Count; j += graph_step)
            {
                graphsnum++;

                double curTemperature = device.tempList[j].temp;
                // The curve starts at its first sample, not at the zero-degree baseline.
                if (graphsnum == 1) prevTemperature = curTemperature;


                // Segment n runs from x=220+(n-1)*xZoom to 220+n*xZoom; with xZoom 2, the fourth
                // sample ends at x=228.
                int x1 = zerox + (graphsnum - 1) * xZoom;
                int y1 = (int)(zeroy - prevTemperature * deltay);

                int x2 = zerox + graphsnum * xZoom;
                int y2 = (int)(zeroy - curTemperature * deltay);
                
                g.DrawLine(lineDataPen[0], x1, y1, x2, y2);

                g.FillEllipse(scaleBrush, x2 - scalePointSize / 2, y2 - scalePointSize / 2, scalePointSize, scalePointSize);


                prevTemperature = curTemperature;


                // Labels use the absolute index j, so with divx 20 a vertical line and mm:ss time
                // appear at samples 0, 20, 40 and so on, whatever the scroll offset.
                if (j % divx == 0)
                {
                    string timescalestring = device.tempList[j].date.ToString("mm:ss");

                    int txtSize = (int)g.MeasureString(timescalestring, scaleFont).Width;
                    
                    g.DrawLine(gridPen, x2, 70, x2, zeroy + 15);              
                    g.FillRectangle(imageRectBrush, x2-txtSize/2, zeroy - divy * deltay - 10, 50, 30);
                    
                    g.DrawString(timescalestring, scaleFont, scaleBrush, x2 - txtSize / 2, zeroy - divy * deltay);
                }


            }




            // Temperatures printing on screen



            double curTemp=device.tempList[device.tempList.Count-1].temp;
            
            // Prints the latest temperature at the 120-degree line (y=80) over a cleared white
            // box, and the slope 240 pixels to its right, both with one decimal.
            g.FillRectangle(imageRectBrush, zerox+50 -5, (zeroy - 120*deltay) -5 , 70,40);
            g.DrawString(curTemp.ToString("F1"), bigFont, gBrush[0], zerox +50, (zeroy - 120 * deltay)-3);

            double curTangent = this.ftangent;

            g.FillRectangle(imageRectBrush, zerox + 50 +240 - 5, (zeroy - 120 * deltay) - 5, 100, 40);
            g.DrawString(curTangent.ToString("F1"), bigFont, gBrush[0], zerox + 50 + 240, (zeroy - 120 * deltay) - 3);

            // Disposes the pens and fonts created here; the stock brushes are not owned by this
            // method.
            gridPen.Dispose(); lineDataPen[0].Dispose();
            scaleFont.Dispose(); bigFont.Dispose();

        }
    }
}
