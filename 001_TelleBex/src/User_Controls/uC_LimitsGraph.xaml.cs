/*
 * Samples three raw readings from a connected Motion2Card and plots them over time in a Windows
 * Forms chart hosted inside this WPF control. Six dashed horizontal lines mark values derived from
 * the card's limits and tolerances. Connect2Card starts two timers. A background timer reads the
 * card every 200 ms and adds each sample to a pending queue and to a full history. A dispatcher
 * timer drains that queue onto the chart every 100 ms on the UI thread. The queue object is the
 * lock for both collections, and the Export menu writes the history to a CSV file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.Windows.Threading;
using System.Windows.Forms.DataVisualization.Charting;
using Obvavia.LLII_Core;
using TelleBex.Backend;
using Microsoft.Win32;
using System.IO;
using System.Text;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_LimitsGraph.xaml
    /// </summary>
    public partial class uC_LimitsGraph : UserControl
    {
        /// <summary>
        /// Holds samples not yet plotted. Update_Tick fills it on a timer thread and Timer_Tick
        /// empties it on the UI thread. It is also the lock object that guards _History.
        /// </summary>
        private Queue<LimitsPoint> toDraw = new Queue<LimitsPoint>();

        private Motion2Card DisplayCard;
        private int displayedScroll =0;
        private System.Windows.Forms.Integration.WindowsFormsHost host;
        /// <summary>
        /// These are the running bounds across all three series and set the Y axis range.
        /// CurrentMin is seeded from the card's X reading in Connect2Card, and CurrentMax starts at
        /// 0.
        /// </summary>
        private double CurrentMin, CurrentMax;
        private Chart m_Chart = new Chart();
        private ChartArea m_CA = new ChartArea();
        private Series m_XSeries = new Series();
        private Series m_YSeries = new Series();
        private Series m_ZSeries = new Series();
        private StripLine m_OLLine = new StripLine();
        private StripLine m_LLine = new StripLine();
        private StripLine m_ILLine = new StripLine();
        private StripLine m_OHLine = new StripLine();
        private StripLine m_HLine = new StripLine();
        private StripLine m_IHLine = new StripLine();
        /// <summary>
        /// Every sample taken since connection, in order, kept for CSV export.
        /// </summary>
        private List<LimitsPoint> _History = new List<LimitsPoint>();
        private DispatcherTimer Timer = new DispatcherTimer();
        /// <summary>
        /// Unlike the DispatcherTimer above, this timer raises Elapsed on a thread-pool thread, so
        /// its handler only reads the card and queues data and never touches the chart.
        /// </summary>
        private System.Timers.Timer update = new System.Timers.Timer();
        /// <summary>
        /// Left edge of the X axis whenever no scrolling window applies.
        /// </summary>
        private DateTime start;

        private System.Windows.Forms.ContextMenu m_ContextMenu;
        private System.Windows.Forms.MenuItem m_ExportMenuItem = new System.Windows.Forms.MenuItem();

        public uC_LimitsGraph()
        {
            InitializeComponent();
            
            Timer.Interval = TimeSpan.FromMilliseconds(100);
            Timer.Tick += Timer_Tick;
            Timer.Stop();

            update.Interval = 200;
            update.Elapsed += Update_Tick;
            update.Enabled = false;

            host = new System.Windows.Forms.Integration.WindowsFormsHost();

            AddLine(m_OLLine);
            AddLine(m_LLine);
            AddLine(m_ILLine);
            AddLine(m_OHLine);
            AddLine(m_HLine);
            AddLine(m_IHLine);

            m_CA.AxisX.Title = "Time";
            m_CA.AxisX.LabelStyle.Format = "hh:mm";
            m_CA.AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
            m_CA.AxisX.MajorGrid.LineColor = System.Drawing.Color.DimGray;
            m_CA.AxisX.IntervalType = DateTimeIntervalType.Minutes;

            m_CA.AxisY.Title = "X Limit";
            m_CA.AxisY.IsStartedFromZero = false;
            m_CA.AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
            m_Chart.ChartAreas.Add(m_CA);

            m_XSeries.ChartType = SeriesChartType.FastLine;
            m_XSeries.Color = System.Drawing.Color.Blue;
            m_XSeries.XValueType = ChartValueType.DateTime;
            m_XSeries.MarkerSize = 2;
            m_Chart.Series.Add(m_XSeries);

            m_YSeries.ChartType = SeriesChartType.FastLine;
            m_YSeries.Color = System.Drawing.Color.Green;
            m_YSeries.XValueType = ChartValueType.DateTime;
            m_YSeries.MarkerSize = 2;
            m_Chart.Series.Add(m_YSeries);

            m_ZSeries.ChartType = SeriesChartType.FastLine;
            m_ZSeries.Color = System.Drawing.Color.Red;
            m_ZSeries.XValueType = ChartValueType.DateTime;
            m_ZSeries.MarkerSize = 2;

            SetupContextMenu();
            m_Chart.ContextMenu = m_ContextMenu;

            m_Chart.Series.Add(m_ZSeries);

            host.Child = m_Chart;
            mainGrid.Children.Add(host);

            start = DateTime.Now;
        }

        private void SetupContextMenu()
        {
            m_ContextMenu = new System.Windows.Forms.ContextMenu();

            m_ExportMenuItem.Text = "Export";
            m_ExportMenuItem.Click += mi_Export_Click;
 

            m_ContextMenu.MenuItems.Add(m_ExportMenuItem);
        }

        /// <summary>
        /// Asks for a target file and writes one CSV row per recorded sample: the date, the time
        /// with milliseconds, then the X, Y and Z raw values.
        /// </summary>
        private void mi_Export_Click(object sender, EventArgs e)
        {
            SaveFileDialog sd = new SaveFileDialog();
            sd.FileName = "Motion_2_Limits".ToString();
            sd.DefaultExt = ".csv";
            //csv format is the filetype currently being exported. Other file formats can be added if desired.

            if (sd.ShowDialog() == true)
            {
                StringBuilder strtext = new StringBuilder();
                List<LimitsPoint> history;
                // Copies the history under the shared lock so the timer thread can keep appending
                // while the rows are built.
                lock (toDraw) { history = new List<LimitsPoint>(_History); }
                
                strtext.AppendLine("\rDate,Time(hh:mm:ss.000),X , Y, Z");
                foreach (LimitsPoint temp in history)
                {
                    strtext.Append(temp.Time.ToString("yyyy/MM/dd")); strtext.Append(",");
                    strtext.Append(temp.Time.ToString("HH:mm:ss.fff")); strtext.Append(",");
                    strtext.Append(temp.X); strtext.Append(",");
                    strtext.Append(temp.Y); strtext.Append(",");
                    strtext.Append(temp.Z); 
                    strtext.AppendLine("");
                }
                File.WriteAllText(sd.FileName, strtext.ToString());
            }
        }

        /// <summary>
        /// With StripWidth 0, the strip line draws as a single dashed red horizontal line at its
        /// IntervalOffset on the Y axis.
        /// </summary>
        private void AddLine(StripLine sl)
        {
            sl.BorderDashStyle = ChartDashStyle.Dash;
            sl.BorderColor = System.Drawing.Color.Red;
            sl.BorderWidth = 2;
            sl.StripWidth = 0;
            m_CA.AxisY.StripLines.Add(sl);
        }

        /// <summary>
        /// Only a Motion2Card is accepted; any other card leaves both timers stopped and the chart
        /// empty.
        /// </summary>
        public void Connect2Card(Card TheCard)
        {
            if (TheCard is Motion2Card)
            {
                DisplayCard = (Motion2Card)TheCard;
                DisplayCard.RetreiveRawLimits = true;
                CurrentMin = DisplayCard.RawX;
                update.Start();
                Timer.Start();
            }
        }

        /// <summary>
        /// The timer stops while it samples and restarts afterwards, so a slow card read cannot
        /// overlap the next tick.
        /// </summary>
        private void Update_Tick(object sender, EventArgs e)
        {
            update.Stop();
            TempStore _TempStore = new TempStore();
            LimitsPoint temp = new LimitsPoint(DateTime.Now, DisplayCard.RawX, DisplayCard.RawY, DisplayCard.RawZ);
            // The queue and history are updated under the lock that the UI thread uses to drain
            // and copy them.
            lock (toDraw)
            {
                toDraw.Enqueue(temp);
                this._History.Add(temp);
            }
            update.Start();
        }

        /// <summary>
        /// Plots every queued point, moves the visible time window, then repositions the limit
        /// lines from the card's current values; it stops and restarts itself like Update_Tick.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            Timer.Stop();
            lock (toDraw)
            {
                while (toDraw.Count > 0)
                {
                    LimitsPoint temp = toDraw.Dequeue();
                    AddPoint(temp.Time, temp.X, temp.Y, temp.Z);

                    // HeaterGraphScroll is a window length in minutes, and 0 shows everything
                    // since start. When the setting changes, the window first snaps back to start.
                    // Once more minutes than the setting have passed, the left edge follows the
                    // clock. For example, a setting of 5 at twelve minutes after start gives a
                    // minimum of now minus 5 minutes.
                    if (LL2Control.Settings.HeaterGraphScroll != 0)
                    {
                        if (displayedScroll != LL2Control.Settings.HeaterGraphScroll)
                        {
                            m_CA.AxisX.Minimum = start.ToOADate();
                        }
                        if (start.AddSeconds(60 * LL2Control.Settings.HeaterGraphScroll) < DateTime.Now)
                        {
                            m_CA.AxisX.Minimum = DateTime.Now.AddSeconds(-60 * LL2Control.Settings.HeaterGraphScroll).ToOADate();
                        }
                    }
                    else
                    {
                        m_CA.AxisX.Minimum = start.ToOADate();
                    }

                    displayedScroll = LL2Control.Settings.HeaterGraphScroll;
                }
            }

            // Example: Lowl 100, Highl 200, InTolerance 5 and OutTolerance 10 place lines at 100,
            // 200, 95, 110, 205 and 190.
            m_LLine.IntervalOffset = DisplayCard.Lowl;
            m_HLine.IntervalOffset = DisplayCard.Highl;
            m_ILLine.IntervalOffset = DisplayCard.Lowl - DisplayCard.InTolerance;
            m_OLLine.IntervalOffset = DisplayCard.Lowl + DisplayCard.OutTolerance;
            m_IHLine.IntervalOffset = DisplayCard.Highl + DisplayCard.InTolerance;
            m_OHLine.IntervalOffset = DisplayCard.Highl - DisplayCard.OutTolerance;
            Timer.Start();
        }

        /// <summary>
        /// Widens the running bounds with all three readings, then fits the Y axis to them with 2
        /// units of padding. For example, bounds of 100 and 250 give an axis from 98 to 252. A
        /// minimum of 2 or less pins the axis at 0 instead.
        /// </summary>
        private void AddPoint(DateTime time, ushort rawX, ushort rawY, ushort rawZ)
        {
            if (rawX < CurrentMin) { CurrentMin = rawX; }
            if (rawX > CurrentMax) { CurrentMax = rawX; }
            if (rawY < CurrentMin) { CurrentMin = rawY; }
            if (rawY > CurrentMax) { CurrentMax = rawY; }
            if (rawZ < CurrentMin) { CurrentMin = rawZ; }
            if (rawZ > CurrentMax) { CurrentMax = rawZ; }

            m_XSeries.Points.AddXY(time, rawX);
            m_YSeries.Points.AddXY(time, rawY);
            m_ZSeries.Points.AddXY(time, rawZ);

            if (CurrentMin > 2 || CurrentMin < 0)
            {
                m_CA.AxisY.Minimum = Convert.ToInt32(CurrentMin - 2);
            }
            else
            {
                m_CA.AxisY.Minimum = 0;
            }
            m_CA.AxisY.Maximum = Convert.ToInt32(CurrentMax + 2);
        }
    }

    /// <summary>
    /// One timestamped sample of the three raw readings, shared by the plotting queue and the
    /// export history.
    /// </summary>
    public class LimitsPoint
    {
        public DateTime Time { get; set; }
        public ushort X { get; set; }
        public ushort Y { get; set; }
        public ushort Z { get; set; }
        public LimitsPoint(DateTime time, ushort x, ushort y, ushort z)
        {
            this.Time = time;
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
    }
}
