/*
 * Samples a Motion2Card's heat sink and CPU temperatures once a second and plots them as a red and
 * a blue line on a WinForms chart hosted inside this WPF control. Connect2Card starts both timers.
 * The System.Timers sampler runs off the UI thread and puts each reading into a draw queue and a
 * history list, under locks. A DispatcherTimer on the UI thread empties the queue into the chart,
 * widens the Y axis and moves the X axis to the scroll window. The chart's context menu writes the
 * history to a CSV file.
 */
using Obvavia.LLII_Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms.Integration;
using System.Drawing;
using System.Timers;
using static TelleBex.Backend.LL2Control;
using System.Linq.Expressions;
using System.Threading;
using System.IO;
using Microsoft.Win32;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_M2Temperatures.xaml
    /// </summary>
    public partial class uC_M2Temperatures : System.Windows.Controls.UserControl
    {
        // Settings is the program's settings here, not the namespace User_Controls.Settings.
        private static Backend.LL2Settings Settings { get { return Backend.LL2Control.Settings; } }
        
        /// <summary>
        /// Points are handed from the sampling thread to the UI thread here. Only Timer_Tick
        /// removes them.
        /// </summary>
        Queue<M2TempPoint> toDraw = new Queue<M2TempPoint>();
        /// <summary>
        /// Every sample since the control was created, kept only for CSV export. Nothing is ever
        /// removed from it.
        /// </summary>
        List<M2TempPoint> _History = new List<M2TempPoint>();

        Motion2Card DisplayCard;
        /// <summary>
        /// The HeaterGraphScroll value applied on the last draw. It starts at 0, so the first draw
        /// after a non-zero setting resets the X minimum to start.
        /// </summary>
        int displayedScroll;

        WindowsFormsHost host;

        Chart m_Chart = new Chart();
        ChartArea m_CA = new ChartArea();
        Series m_HSeries = new Series();
        Series m_CSeries = new Series();

        private double CurrentMin;
        private double CurrentMax;

        /// <summary>
        /// Left edge of the X axis when scrolling is off, or before the scroll window has filled.
        /// </summary>
        DateTime start;

        DispatcherTimer Timer = new DispatcherTimer();

        System.Timers.Timer update = new System.Timers.Timer();

        //Context Menu/s
        System.Windows.Forms.MenuItem m_ExportMenuItem = new System.Windows.Forms.MenuItem();
        System.Windows.Forms.ContextMenu m_ContextMenu;

        public uC_M2Temperatures()
        {
            InitializeComponent();

            App.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            
            //Create the timer for redrawing. Not too quickly, otherwise we won't be able to tell what's happening..
            Timer.Interval = TimeSpan.FromMilliseconds(1000);
            Timer.Tick += Timer_Tick;

            // Neither timer runs until Connect2Card accepts a card.
            Timer.Stop();

            //Specify the update rate
            update.Interval = 1000;
            update.Elapsed += Update_Tick;
            update.Enabled = false;
            

            //Create the chart. WPF has no chart support, so we are forced to use WinForms interop
            host = new WindowsFormsHost();

            // English fallback title. SetText at the end of the constructor replaces it with the
            // localised resource.
            m_CA.AxisX.Title = "Time"; // Will change this with language support...
            m_CA.AxisX.LabelStyle.Format = "hh:mm";
            m_CA.AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
            m_CA.AxisX.MajorGrid.LineColor = System.Drawing.Color.DimGray;
            m_CA.AxisX.IntervalType = DateTimeIntervalType.Minutes;

            m_CA.AxisY.Title = "Temperature (°C)"; //Will change with language support...
            m_CA.AxisY.IsStartedFromZero = false;
            m_CA.AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
            m_CA.AxisY.Interval = 2;

            m_Chart.ChartAreas.Add(m_CA);


            m_HSeries.ChartType = SeriesChartType.FastLine;
            m_HSeries.Color = System.Drawing.Color.Red;
            m_HSeries.XValueType = ChartValueType.DateTime;
            m_HSeries.MarkerSize = 2;

            m_Chart.Series.Add(m_HSeries);


            m_CSeries.ChartType = SeriesChartType.FastLine;
            m_CSeries.Color = System.Drawing.Color.Blue;
            m_CSeries.XValueType = ChartValueType.DateTime;
            m_CSeries.MarkerSize = 2;

            //Context Menu addition
            SetupContextMenu();
            // The context menu is attached to the WinForms chart, not to the WPF control, so
            // right-clicking the plot shows Export.
            m_Chart.ContextMenu = m_ContextMenu;

            m_Chart.Series.Add(m_CSeries);

            

            host.Child = m_Chart;
            this.mainGrid.Children.Add(host);

            start = DateTime.Now;

            SetText();
        }

        //Setup the context menu
        private void SetupContextMenu()
        {
            m_ContextMenu = new System.Windows.Forms.ContextMenu();

            m_ExportMenuItem.Text = "Export";
            m_ExportMenuItem.Click += mi_Export_Click;
            m_ContextMenu.MenuItems.Add(m_ExportMenuItem);
        }

        //Export Figure Data
        private void mi_Export_Click(object sender, EventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = "Motion_2_Temperatures".ToString();
            saveFileDialog.DefaultExt = ".csv";

            if (saveFileDialog.ShowDialog() == true)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("\rDate,Time(hh:mm:ss.000),Heat Sink Temp, CPU Temp");                

                //Temps
                M2TempPoint[] snapshot;
                // Copies the list under the lock, so the sampler can keep appending while the file
                // is built.
                lock (_History) snapshot = _History.ToArray();
                foreach (M2TempPoint ThePoint in snapshot)
                {
                    sb.Append(ThePoint.Time.ToString("yyyy/MM/dd"));
                    sb.Append(",");
                    sb.Append(ThePoint.Time.ToString("HH:mm:ss.fff"));
                    sb.Append(",");
                    sb.Append(ThePoint.Heat);
                    sb.Append(",");
                    sb.Append(ThePoint.CPU);
                    sb.AppendLine("");
                }

                // Replaces any existing file at the chosen path.
                System.IO.File.WriteAllText(saveFileDialog.FileName, sb.ToString());
            }
        }

        private void SetText()
        {
            // BeginInvoke queues the title change on the UI thread, so SetText can be called from
            // any thread without blocking.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                m_CA.AxisX.Title = System.Windows.Application.Current.Resources["Time"].ToString();
                m_CA.AxisY.Title = System.Windows.Application.Current.Resources["Temperature"].ToString() + " (" + System.Windows.Application.Current.Resources["DegC"].ToString() + ")";
            }));            
        }

        void Instance_LanguageChangedEvent(object sender, EventArgs e)
        {
            SetText();
        }

        public void Connect2Card(Obvavia.LLII_Core.Card TheCard)
        {
            // Any other kind of card is ignored, and the timers stay stopped.
            if (TheCard is Motion2Card)
            {
                DisplayCard = (Motion2Card)TheCard;
                DisplayCard.RetreiveTemperatures = true;

                // The Y-range minimum is seeded from the card's RawX, and CurrentMax stays at its
                // default of 0. AddPoint only ever lowers the minimum and raises the maximum.
                CurrentMin = DisplayCard.RawX;

                update.Start();
                Timer.Start();
                
            }
        }

        private void Update_Tick(object sender, EventArgs e)
        {
            // Stopping here and restarting at the end keeps elapsed handlers from overlapping. The
            // next sample comes about 1000 ms after this one finishes. DisplayCard is set before
            // this timer starts, because only Connect2Card starts it.
            update.Stop();

            TempStore TheTemp = new TempStore();

            M2TempPoint ThePoint = new M2TempPoint(DateTime.Now, DisplayCard.HeatSinkTemp, DisplayCard.CPUTemp);
            lock (toDraw) toDraw.Enqueue(ThePoint);
            lock (_History) _History.Add(ThePoint);
            update.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Paused while the queue drains, then restarted, so the next drain comes a second
            // after this one ends.
            Timer.Stop();
            
            while (toDraw.Count > 0)
            {
                M2TempPoint ThePoint;
                lock (toDraw) ThePoint = toDraw.Dequeue();
                
                AddPoint(ThePoint.Time, ThePoint.Heat, ThePoint.CPU);

                // HeaterGraphScroll is a window length in minutes, and 0 means show everything
                // since start. For example, with a value of 5, a start at 10:00 and now 10:07, the
                // minimum becomes 10:02.
                if (Settings.HeaterGraphScroll != 0)
                {
                    // When the setting has just changed, the window first snaps back to start. The
                    // check below then moves it forward again if the new window has already
                    // filled.
                    if (displayedScroll != Settings.HeaterGraphScroll)
                    {
                        m_CA.AxisX.Minimum = start.ToOADate();
                    }

                    if (start.AddSeconds(60 * Settings.HeaterGraphScroll) < DateTime.Now)
                    {
                        m_CA.AxisX.Minimum = DateTime.Now.AddSeconds(-60 * Settings.HeaterGraphScroll).ToOADate();
                    }
                }
                else
                {
                    m_CA.AxisX.Minimum = start.ToOADate();
                }

                displayedScroll = Settings.HeaterGraphScroll;

            }

            Timer.Start();
        }

        /// <summary>
        /// Both temperatures share one Y range, so each value is checked against the same running
        /// minimum and maximum.
        /// </summary>
        private void AddPoint(DateTime time, double rawX, double rawY)
        {
            if (rawX < CurrentMin)
            {
                CurrentMin = rawX;
            }

            if (rawX > CurrentMax)
            {
                CurrentMax = rawX;
            }

            if (rawY < CurrentMin)
            {
                CurrentMin = rawY;
            }

            if (rawY > CurrentMax)
            {
                CurrentMax = rawY;
            }

            m_HSeries.Points.AddXY(time, rawX);
            m_CSeries.Points.AddXY(time, rawY);

            // The axis gets a 2-degree margin below the data, except when the minimum lies within
            // 0 to 2, where the axis is pinned at 0 so it doesn't go negative. Convert.ToInt32
            // rounds to the nearest whole number. For example, a minimum of 23.4 gives 21.4, which
            // rounds to 21.
            if (CurrentMin > 2 || CurrentMin < 0)
            {
                m_CA.AxisY.Minimum = Convert.ToInt32(CurrentMin - 2);
            }
            else
            {
                m_CA.AxisY.Minimum = 0;
            }

            // For example, a maximum of 41.7 gives 43.7, which rounds to 44. The range only ever
            // widens, because CurrentMin and CurrentMax never move back.
            m_CA.AxisY.Maximum = Convert.ToInt32(CurrentMax + 2);

        }
    }

    /// <summary>
    /// One sample: the time it was taken, the heat sink temperature (Heat) and the CPU temperature
    /// (CPU). The same instance goes both to the draw queue and to the history.
    /// </summary>
    public class M2TempPoint
    {
        public DateTime Time { get; set; }
        public double Heat { get; set; }
        public double CPU { get; set; }

        public M2TempPoint(DateTime time, double h, double c)
        {
            this.Time = time;
            this.Heat = h;
            this.CPU = c;
        }
    }
}
