/*
 * Plots a heater card's bath, heater and heater-target temperatures over time on a WinForms chart
 * hosted inside a WPF user control. Connect2Card subscribes to the card, clears the series,
 * replays the card's stored history and then starts two timers. A System.Timers.Timer samples the
 * card every 200 ms on a pool thread and pushes raw readings into a locked queue. A 100 ms
 * DispatcherTimer drains that queue on the UI thread, converts readings to display units, plots
 * them, and moves the axis range, scroll window and strip lines. Language changes reapply
 * localized labels, and a context menu saves or copies the chart image.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms.Integration;

using System.Drawing;

using Microsoft.Win32;

using System.IO;

using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

using TelleBex.Backend;

using System.Timers;


namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_Graph.xaml
    /// </summary>
    public partial class uC_Graph : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Tick period in milliseconds for the drawing timer; the sampling timer runs at twice
        /// this, so 200 ms.
        /// </summary>
        private int m_UpdateTime = 100;
        /// <summary>
        /// Running Y range in display units, widened outward by AddPoint and converted by setUnits;
        /// CurrentMax starts at 0.
        /// </summary>
        private double CurrentMin;
        private double CurrentMax;
        /// <summary>
        /// HeaterGraphScroll value seen on the last drained sample, used to detect a change of the
        /// scroll setting.
        /// </summary>
        private int displayedScroll;

        /// <summary>
        /// Assigned only in Connect2Card; both timer handlers read it, which is why the timers
        /// start only after it is set.
        /// </summary>
        private Obvavia.LLII_Core.HeaterCard DisplayCard;
        /// <summary>
        /// Units the plotted points are in; Timer_Tick compares it with the settings to detect a
        /// unit switch.
        /// </summary>
        private Obvavia.LLII_Core.Util.HeaterUnits PrevUnits;

        /// <summary>
        /// Hand-off between the sampling thread (Update_Tick) and the UI thread (Timer_Tick); every
        /// Enqueue and Dequeue locks on the queue itself.
        /// </summary>
        private Queue<TempStore> toDraw = new Queue<TempStore>();

        private System.Windows.Forms.DataVisualization.Charting.Chart m_Chart = new System.Windows.Forms.DataVisualization.Charting.Chart();
        private System.Windows.Forms.DataVisualization.Charting.ChartArea m_CA = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
        private System.Windows.Forms.DataVisualization.Charting.Series m_BSeries = new System.Windows.Forms.DataVisualization.Charting.Series();
        private System.Windows.Forms.DataVisualization.Charting.Series m_HSeries = new System.Windows.Forms.DataVisualization.Charting.Series();
        private System.Windows.Forms.DataVisualization.Charting.Series m_HTSeries = new Series();
        private System.Windows.Forms.DataVisualization.Charting.StripLine m_TLine = new System.Windows.Forms.DataVisualization.Charting.StripLine();
        private System.Windows.Forms.DataVisualization.Charting.StripLine m_MHLine = new System.Windows.Forms.DataVisualization.Charting.StripLine();
        private System.Windows.Forms.DataVisualization.Charting.Legend m_legend = new System.Windows.Forms.DataVisualization.Charting.Legend();

        private WindowsFormsHost host;


        private System.Windows.Forms.MenuItem m_SaveMenuItem = new System.Windows.Forms.MenuItem();
        private System.Windows.Forms.MenuItem m_CopyMenuItem = new System.Windows.Forms.MenuItem();


        /// <summary>
        /// Drawing timer; a DispatcherTimer, so Timer_Tick runs on the UI thread and may touch the
        /// chart directly.
        /// </summary>
        private DispatcherTimer Timer = new DispatcherTimer();
        /// <summary>
        /// Sampling timer; its Elapsed handler runs on a pool thread, so it only reads the card and
        /// enqueues.
        /// </summary>
        private System.Timers.Timer update = new System.Timers.Timer();
        /// <summary>
        /// Construction time, used as the X axis left edge when scrolling is off or the scroll
        /// window has not yet filled.
        /// </summary>
        DateTime start;

        public uC_Graph()
        {
            InitializeComponent();

            start = DateTime.Now;

            App.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;


            // Both timers are created stopped; Connect2Card starts them once a card exists.
            Timer.Interval = TimeSpan.FromMilliseconds(m_UpdateTime);
            Timer.Tick += Timer_Tick;
            Timer.Stop();

            update.Interval = m_UpdateTime * 2;
            update.Elapsed += Update_Tick;
            update.Enabled = false;

            // The WinForms chart cannot sit in WPF directly, so it is wrapped in this host and
            // added to mainGrid below.
            this.host = new WindowsFormsHost();


            // Axis X
            m_CA.AxisX.Title = "Time";
            m_CA.AxisX.LabelStyle.Format = "hh:mm"; 
            m_CA.AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dot;
            m_CA.AxisX.MajorGrid.LineColor = System.Drawing.Color.DimGray;
           
            // One grid line and label per minute of the DateTime X axis.
            m_CA.AxisX.IntervalType = DateTimeIntervalType.Minutes;
            m_CA.AxisX.Interval = 1;

            // Axis Y
            m_CA.AxisY.Title = "Temperature";
            m_CA.AxisY.IsStartedFromZero = false;
            m_CA.AxisY.Interval = 1;
            m_CA.AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dot;

            // Target Line
            m_TLine.BorderDashStyle = ChartDashStyle.Dash;
            m_TLine.BorderColor = System.Drawing.Color.Red;
            m_TLine.BorderWidth = 2;
            // With StripWidth 0, IntervalOffset is the Y value where a horizontal line is drawn;
            // Timer_Tick overwrites it every tick with the card's target temperature.
            m_TLine.IntervalOffset = 33;
            m_TLine.StripWidth = 0;
            m_TLine.Text = "Target";
            m_TLine.TextLineAlignment = StringAlignment.Far;

            m_CA.AxisY.StripLines.Add(m_TLine);

            // Maximum Heater
            m_MHLine.BorderDashStyle = ChartDashStyle.Dash;
            m_MHLine.BorderColor = System.Drawing.Color.Red;
            m_MHLine.BorderWidth = 2;
            // Placeholder like the target line; replaced each tick by the card's MaxTemperature.
            m_MHLine.IntervalOffset = 60;
            m_MHLine.StripWidth = 0;
            m_MHLine.Text = "Maximum Heater";
            m_MHLine.TextLineAlignment = StringAlignment.Far;

            m_CA.AxisY.StripLines.Add(m_MHLine);

            // Add Chart Area
            m_Chart.ChartAreas.Add(m_CA);

            // Legend
            m_legend.Alignment = StringAlignment.Center;
            m_legend.BackImageAlignment = ChartImageAlignmentStyle.Bottom;

            m_legend.Docking = Docking.Bottom;
            m_legend.LegendStyle = LegendStyle.Row;
            m_legend.Name = "Legend1";

            m_Chart.Legends.Add(m_legend);

            // Bath Series
            m_BSeries.ChartType = SeriesChartType.FastLine;
            m_BSeries.Color = System.Drawing.Color.Blue;
            m_BSeries.Name = "Bath";
            m_BSeries.Legend = "Legend1";
            m_BSeries.XValueType = ChartValueType.DateTime;
            m_BSeries.MarkerSize = 2;


            // Heater Series
            m_HSeries.ChartType = SeriesChartType.FastLine;
            m_HSeries.Color = System.Drawing.Color.Green;
            m_HSeries.Name = "Heater";
            m_HSeries.Legend = "Legend1";
            m_HSeries.XValueType = ChartValueType.DateTime;

            // Heater Target
            m_HTSeries.ChartType = SeriesChartType.FastLine;
            m_HTSeries.Color = System.Drawing.Color.HotPink;
            m_HTSeries.Name = "Heater Target";
            m_HTSeries.XValueType = ChartValueType.DateTime;
            // Hidden until the dev menu flag is set; AddPoint still appends its points, so
            // toggling it shows the full history.
            m_HTSeries.Enabled = false;
            

            // Add Series To Chart
            m_Chart.Series.Add(m_BSeries);
            m_Chart.Series.Add(m_HSeries);
            m_Chart.Series.Add(m_HTSeries);

            // Context Menu
            System.Windows.Forms.ContextMenu m_menu = new System.Windows.Forms.ContextMenu();

            m_SaveMenuItem.Text = "Save Image";
            m_SaveMenuItem.Click +=new EventHandler(mi_Click);
            m_menu.MenuItems.Add(m_SaveMenuItem);

            m_CopyMenuItem.Text = "Copy Image";
            m_CopyMenuItem.Click +=new EventHandler(mc_Click);
            m_menu.MenuItems.Add(m_CopyMenuItem);

            m_Chart.ContextMenu = m_menu;

            host.Child = m_Chart;
            this.mainGrid.Children.Add(host);

            // Replaces the hard-coded English labels above with localized ones.
            SetText();

 
        }

        private void SetText()
        {
            // Queued to the dispatcher because the language event may arrive off the UI thread;
            // the body reads each label from application resources.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
            
                m_CA.AxisX.Title = (System.Windows.Application.Current.Resources["UC_GRH_Time"].ToString());
                m_CA.AxisY.Title = (System.Windows.Application.Current.Resources["UC_GRH_Temperature"].ToString()) + " (" + Core.HeaterUnits() + ")";
                m_TLine.Text = (System.Windows.Application.Current.Resources["UC_GRH_Target"].ToString());
                m_MHLine.Text = (System.Windows.Application.Current.Resources["UC_GRH_MaximumHeater"].ToString());

                // Renaming the series also renames their legend entries.
                m_BSeries.Name = (System.Windows.Application.Current.Resources["UC_GRH_Bath"].ToString());
                m_HSeries.Name = (System.Windows.Application.Current.Resources["UC_GRH_Heater"].ToString());
                m_HTSeries.Name = (System.Windows.Application.Current.Resources["UC_GRH_HeaterTarget"].ToString());

                m_SaveMenuItem.Text = (System.Windows.Application.Current.Resources["UC_GRH_SaveImage"].ToString());
                m_CopyMenuItem.Text = (System.Windows.Application.Current.Resources["UC_GRH_CopyImage"].ToString());

            }));
        }

        void Instance_LanguageChangedEvent(object sender, EventArgs e)
        {
            SetText();
        }

        /// <summary>
        /// Renders the chart to PNG in memory before showing the dialog; the stream is rewound
        /// before the Bitmap reads it, and nothing is written if the dialog is cancelled.
        /// </summary>
        private void mi_Click(object sender, EventArgs e)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                m_Chart.SaveImage(ms, ChartImageFormat.Png);

                var sfd = new Microsoft.Win32.SaveFileDialog();

                sfd.FileName = (System.Windows.Application.Current.Resources["UC_GRH_Filename"].ToString());
                sfd.DefaultExt = ".png";

                if (sfd.ShowDialog() == true)
                {
                    ms.Position = 0;
                    var bm = new Bitmap(ms);
                    bm.Save(sfd.FileName);
                }
            }
        }

        /// <summary>
        /// Same render-to-memory approach as mi_Click but as BMP, put on the clipboard as an image.
        /// </summary>
        private void mc_Click(object sender, EventArgs e)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                m_Chart.SaveImage(ms, ChartImageFormat.Bmp);

                ms.Position = 0;
                System.Windows.Forms.Clipboard.SetImage(new Bitmap(ms));
            }
        }

        /// <summary>
        /// Swaps the displayed card; the old card's handler is removed first so one card change
        /// never draws two split bars. A non-HeaterCard argument still unsubscribes the old card
        /// but leaves DisplayCard and the timers as they were.
        /// </summary>
        public void Connect2Card(Obvavia.LLII_Core.Card TheCard)
        {
            if (DisplayCard != null)
            {
                DisplayCard.HeaterEnabledDisabled -= HeaterChanged;
            }

            if (TheCard is HeaterCard)
            {
                DisplayCard = (HeaterCard)TheCard;
                DisplayCard.HeaterEnabledDisabled += HeaterChanged;

                // Seeds the minimum from the card's current bath reading rather than from 0, so
                // the Y range starts near real data.
                CurrentMin = DisplayCard.BathTemp;

                m_BSeries.Points.Clear();
                m_HSeries.Points.Clear();
                m_HTSeries.Points.Clear();

                // History is replayed before the timers start, so live samples always land after
                // it on the chart.
                loadHistory();

                update.Start();
                Timer.Start();
            }

            
        }

        /// <summary>
        /// Stopping and restarting around the work keeps a slow card read from overlapping the next
        /// Elapsed on another pool thread; readings stay raw and are converted on the UI thread.
        /// </summary>
        private void Update_Tick(object sender, EventArgs e)
        {
            update.Stop();

            TempStore latest = new TempStore();
            latest.Time = DateTime.Now;
            latest.Temperature1 = DisplayCard.BathTemp;
            latest.Temperature2 = DisplayCard.HeaterTemp;
            latest.Temperature3 = DisplayCard.HeaterTarget;

            lock (toDraw)
            {
                toDraw.Enqueue(latest);
            }
            
            update.Start();

        }

        /// <summary>
        /// Stopped during the work and restarted at the end, so a long drain never stacks ticks;
        /// while settings are null the queue is left intact for a later tick.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            Timer.Stop();

            if (LL2Control.Settings == null)
            {
                Timer.Start();
                return;
            }

            // On a unit switch the bath and heater series are cleared and rebuilt from history;
            // loadHistory calls setUnits, which updates PrevUnits so this runs only once per
            // switch.
            if (PrevUnits != LL2Control.Settings.HeaterUnits)
            {
                // Just Swapping units!
                m_BSeries.Points.Clear();
                m_HSeries.Points.Clear();

                loadHistory();
            }

            if (DevMode.GetDevMenuBool(Dev_Menu.HeaterTarget))
            {
                m_HTSeries.Enabled = true;
            }
            else
            {
                m_HTSeries.Enabled = false;
            }

            // Count is read outside the lock, which holds because only this UI loop dequeues: a
            // non-zero count cannot drop to zero before the Dequeue below.
            while (toDraw.Count > 0)
            {
                TempStore latest;
                lock (toDraw)
                {
                    latest = toDraw.Dequeue();
                }
                if (latest != null)
                {
                    // Queued readings are converted from Celsius into the current display units
                    // here.
                    AddPoint(latest.Time, UnitConvert.CelciusToUnits(latest.Temperature1), UnitConvert.CelciusToUnits(latest.Temperature2), UnitConvert.CelciusToUnits(latest.Temperature3));

                    // HeaterGraphScroll is a window in minutes, 0 meaning show everything since
                    // start. Example: scroll 5, start 10:00; at 10:03 the minimum stays 10:00, at
                    // 10:07 it becomes 10:02.
                    if (LL2Control.Settings.HeaterGraphScroll != 0)
                    {
                        if (displayedScroll != LL2Control.Settings.HeaterGraphScroll)
                        {
                            // A changed scroll setting first snaps back to start; the next check
                            // moves it forward again if the new window is already full.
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

            // Horizontal lines follow the card's current target and maximum each tick, taken from
            // the card as read.
            m_TLine.IntervalOffset = DisplayCard.TargetTemperature;
            m_MHLine.IntervalOffset = DisplayCard.MaxTemperature;


            Timer.Start();
        }

        /// <summary>
        /// Widens CurrentMin and CurrentMax to include the new point, appends to all three series
        /// and recomputes the Y axis. The heater target only counts toward the range while its dev
        /// flag is set, and the card's target temperature can only raise the maximum.
        /// </summary>
        private void AddPoint(DateTime time, double BathTemp, double HeaterTemp, double HeaterTarget)
        {
            if (BathTemp < CurrentMin)
            {
                CurrentMin = BathTemp;
            }

            if (HeaterTemp < CurrentMin)
            {
                CurrentMin = HeaterTemp;
            }

            if (DevMode.GetDevMenuBool(Dev_Menu.HeaterTarget))
            {
                if (HeaterTarget < CurrentMin)
                {
                    CurrentMin = HeaterTarget;
                }
            }

            if (BathTemp > CurrentMax)
            {
                CurrentMax = BathTemp;
            }

            if (HeaterTemp > CurrentMax)
            {
                CurrentMax = HeaterTemp;
            }

            if (DisplayCard.TargetTemperature > CurrentMax)
            {
                CurrentMax = DisplayCard.TargetTemperature;
            }

            if (DevMode.GetDevMenuBool(Dev_Menu.HeaterTarget))
            {
                if (HeaterTarget > CurrentMax)
                {
                    CurrentMax = HeaterTarget;
                }
            }

            m_BSeries.Points.AddXY(time, BathTemp);
            m_HSeries.Points.AddXY(time, HeaterTemp);
            // Appended even while the series is hidden, keeping it aligned in time with the other
            // two.
            m_HTSeries.Points.AddXY(time, HeaterTarget);

            // A minimum between 0 and 2 inclusive pins the axis at 0; otherwise 2 degrees of
            // margin are kept. Example: 20.4 gives 18.4, rounded to 18; -3.7 gives -5.7, rounded
            // to -6.
            if (CurrentMin > 2 || CurrentMin < 0)
            {
                m_CA.AxisY.Minimum = Convert.ToInt32(CurrentMin - 2);
            }
            else
            {
                m_CA.AxisY.Minimum = 0;
            }
            // Convert.ToInt32 rounds to nearest, halves to even: a maximum of 25.5 gives 27.5,
            // shown as 28.
            m_CA.AxisY.Maximum = Convert.ToInt32(CurrentMax + 2);
        }

        /// <summary>
        /// Converts the running range from the old units into the card's current ones, then records
        /// the new units; it must run before new points are added in those units.
        /// </summary>
        private void setUnits()
        {
            m_CA.AxisY.Title = (System.Windows.Application.Current.Resources["Temperature"].ToString()) + " (" + Core.HeaterUnits() + ")";

            CurrentMin = DisplayCard.ConvertTempFrom(CurrentMin, PrevUnits);
            CurrentMax = DisplayCard.ConvertTempFrom(CurrentMax, PrevUnits);

            PrevUnits = LL2Control.Settings.HeaterUnits;
        }

        /// <summary>
        /// Copies the card's history into a list, updates units, then plots each raw point
        /// converted by HeaterRaw2Units through the same AddPoint path as live samples.
        /// </summary>
        private void loadHistory()
        {
            List<HeaterPoint> PrevData = new List<HeaterPoint>(DisplayCard.GetHistory());

            setUnits();

            foreach (HeaterPoint p in PrevData)
            {
                AddPoint(p.Time, UnitConvert.HeaterRaw2Units(p.BathTempDouble()), UnitConvert.HeaterRaw2Units(p.HeaterTempDouble()), UnitConvert.HeaterRaw2Units(p.HeaterTargetDouble()));
            }
        }

        /// <summary>
        /// Marks a heater on/off change with a vertical dotted line at the current time on the
        /// DateTime X axis: purple when State is true, orange when false. Marshalled to the UI
        /// thread because the card may raise it from another thread.
        /// </summary>
        private void HeaterChanged(object sender, Obvavia.LLII_Core.HeaterStateEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var splitBar = new StripLine();

                splitBar.BorderDashStyle = ChartDashStyle.Dot;
                splitBar.BorderWidth = 2;
                splitBar.IntervalOffset = DateTime.Now.ToOADate();
                splitBar.StripWidth = 0;

                m_TLine.TextLineAlignment = StringAlignment.Far;

                if (e.State)
                {
                    splitBar.BorderColor = System.Drawing.Color.Purple;
                }
                else
                {
                    splitBar.BorderColor = System.Drawing.Color.Orange;
                }

                m_CA.AxisX.StripLines.Add(splitBar);
                
            }));
        }
    }

    /// <summary>
    /// One raw sample from Update_Tick: Temperature1 is bath, Temperature2 heater and Temperature3
    /// heater target, all in Celsius until Timer_Tick converts them.
    /// </summary>
    public class TempStore
    {
        private DateTime time;
        public DateTime Time { get { return time; } set { time = value; } }

        private double temp1;
        public double Temperature1 { get { return temp1; } set { temp1 = value; } }

        private double temp2;
        public double Temperature2 { get { return temp2; } set { temp2 = value; } }

        private double temp3;
        public double Temperature3 { get { return temp3; } set { temp3 = value; } }
    }
}
