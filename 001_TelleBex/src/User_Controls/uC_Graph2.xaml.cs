using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

using static TelleBex.Backend.LL2Control;

using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using Forms = System.Windows.Forms;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_Graph2.xaml
    /// </summary>
    public partial class uC_Graph2 : UserControl
    {
        // Settings is the program's settings here, not the namespace User_Controls.Settings.
        private static Backend.LL2Settings Settings { get { return Backend.LL2Control.Settings; } }
        /// <summary>
        /// Stays null until Connect2Card receives a Heater2Card; AddPoint reads TargetTemperature
        /// from it, and points only arrive through paths that start after it is set.
        /// </summary>
        private Heater2Card? DisplayCard = null;

        /// <summary>
        /// Taken once in the constructor; it is the left edge of the time axis when no scroll
        /// window applies, and the reference point for the window.
        /// </summary>
        private DateTime _Start;

        private Forms.DataVisualization.Charting.Chart m_Chart = new();
        private Forms.DataVisualization.Charting.ChartArea m_CA = new();
        private Forms.DataVisualization.Charting.Series m_BSeries = new();
        private Forms.DataVisualization.Charting.Series m_HSeries = new();

        private Forms.DataVisualization.Charting.StripLine m_TLine = new();
        private Forms.DataVisualization.Charting.StripLine m_TLineP = new();
        private Forms.DataVisualization.Charting.StripLine m_TLineM = new();

        private Forms.DataVisualization.Charting.Legend m_legend = new();
        private Forms.DataVisualization.Charting.Chart m_Chart2 = new();
        private Forms.DataVisualization.Charting.ChartArea m_CA2 = new();
        private Forms.DataVisualization.Charting.Series m_RSeries = new();
        private Forms.DataVisualization.Charting.Series m_PSeries = new();
        private Forms.DataVisualization.Charting.Series m_ISeries = new();
        private Forms.DataVisualization.Charting.Series m_DSeries = new();
        private Forms.DataVisualization.Charting.StripLine m_0Line = new();
        private Forms.DataVisualization.Charting.StripLine m_1Line = new();
        private Forms.DataVisualization.Charting.Legend m_legend2 = new();

        /// <summary>
        /// HeaterGraphScroll value seen on the previous AddPoint, starting at 0; a difference tells
        /// AddPoint to reset the time axis to _Start before applying the window.
        /// </summary>
        private int _DisplayedScroll;

        /// <summary>
        /// Running extremes of bath and heater values in _CurrentUnits. CurrentMax starts at 0 with
        /// no flag, so it never drops below 0, while CurrentMinNotSet lets the first point seed
        /// CurrentMin.
        /// </summary>
        private double CurrentMin;
        private double CurrentMax;
        private bool CurrentMinNotSet = true;
        private Forms.ContextMenu? m_ContextMenu;
        private Forms.MenuItem m_SaveMenuItem = new();
        private Forms.MenuItem m_CopyMenuItem = new();
        private Forms.MenuItem m_HeaterLineMenuItem = new();
        private Forms.MenuItem m_PIDGraphMenuItem = new();
        /// <summary>
        /// Serialises AddPoint against ChangeUnits; in ChangeUnits it only covers queuing the work,
        /// as the conversion itself runs later on the dispatcher.
        /// </summary>
        private readonly Object _Lock = new Object();

        private Forms.Integration.WindowsFormsHost? host;
        private Forms.Integration.WindowsFormsHost? host2;

        /// <summary>
        /// Units the plotted temperatures are stored in. It starts as C so the constructor's
        /// ChangeUnits call has a known source unit.
        /// </summary>
        private Obvavia.LLII_Core.Util.HeaterUnits _CurrentUnits;

        /// <summary>
        /// The context menu must exist before BH_Graph and AT_Graph, because both assign
        /// m_ContextMenu to their chart and would otherwise attach null.
        /// </summary>
        public uC_Graph2()
        {
            InitializeComponent();

            if (App.Instance != null) { App.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent; }

            SetupContextMenu();

            BH_Graph();
            AT_Graph();
            SetText();

            // set up time of graph
            _Start = DateTime.Now;

            _CurrentUnits = HeaterUnits.C;
            // No points exist yet and CurrentMinNotSet is still true, so this only sets the Y
            // interval and records Core.HUnits in _CurrentUnits once the dispatcher runs it.
            ChangeUnits(Core.HUnits);

            Core.HUnits_Changed += CoreUnitsChanged;
        }

        // Thread-Safety: UI Thread only.
        private void Instance_LanguageChangedEvent(object? sender, EventArgs e)
        { SetText(); }

        /// <summary>
        /// Items are created without text; SetText fills it in. The order of the Add calls is the
        /// order shown in the menu.
        /// </summary>
        private void SetupContextMenu()
        {
            m_ContextMenu = new Forms.ContextMenu();
            m_ContextMenu.Popup += m_ContextMenu_Popup;

            m_HeaterLineMenuItem.Click += mi_HeaterLine_Click;
            m_ContextMenu.MenuItems.Add(m_HeaterLineMenuItem);

            m_PIDGraphMenuItem.Click += mi_PIDGraph_Click;
            m_ContextMenu.MenuItems.Add(m_PIDGraphMenuItem);

            m_SaveMenuItem.Click += mi_Save_Click;
            m_ContextMenu.MenuItems.Add(m_SaveMenuItem);

            m_CopyMenuItem.Click += mi_Copy_Click;
            m_ContextMenu.MenuItems.Add(m_CopyMenuItem);
        }

        /// <summary>
        /// The click handlers only flip the settings, so the check marks are re-read from Settings
        /// each time the menu opens.
        /// </summary>
        private void m_ContextMenu_Popup(object? sender, EventArgs e)
        {
            m_HeaterLineMenuItem.Checked = Settings.HeaterLine;
            m_PIDGraphMenuItem.Checked = Settings.HeaterPIDGraph;
        }

        /// <summary>
        /// Builds the temperature chart and puts it in mainGrid through a WindowsFormsHost; the
        /// English titles and names set here are replaced by SetText.
        /// </summary>
        private void BH_Graph()
        {
            host = new Forms.Integration.WindowsFormsHost();

            // make charts
            m_CA.AxisX.Title = "Time";
            // In .NET format strings "hh" is the 12-hour clock, so the labels carry no AM/PM.
            m_CA.AxisX.LabelStyle.Format = "hh:mm";
            m_CA.AxisX.MajorGrid.LineDashStyle = Forms.DataVisualization.Charting.ChartDashStyle.Dot;
            m_CA.AxisX.MajorGrid.LineColor = System.Drawing.Color.DimGray;
            m_CA.AxisX.IntervalType = Forms.DataVisualization.Charting.DateTimeIntervalType.Minutes;
            m_CA.AxisX.Interval = 1;

            m_CA.AxisY.Title = "Temperature";
            // AddPoint sets Minimum and Maximum explicitly on every point, which fixes the range
            // once data arrives.
            m_CA.AxisY.IsStartedFromZero = false;
            m_CA.AxisY.Interval = 1;
            m_CA.AxisY.MajorGrid.LineDashStyle = Forms.DataVisualization.Charting.ChartDashStyle.Dot;

            m_TLine.BorderDashStyle = Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            m_TLine.BorderColor = System.Drawing.Color.Red;
            m_TLine.BorderWidth = 2;
            // Placeholder positions; AddPoint replaces all three offsets with the card's target
            // temperature and ±0.5.
            m_TLine.IntervalOffset = (33); // base temp
            m_TLine.StripWidth = 0;
            m_TLine.Text = "Target";
            m_TLine.TextLineAlignment = System.Drawing.StringAlignment.Far;
            m_CA.AxisY.StripLines.Add(m_TLine);

            m_TLineP.BorderDashStyle = Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            m_TLineP.BorderColor = System.Drawing.Color.Red;
            m_TLineP.BorderWidth = 1;
            m_TLineP.IntervalOffset = (33.5); // base temp
            m_TLineP.StripWidth = 0;
            m_CA.AxisY.StripLines.Add(m_TLineP);

            m_TLineM.BorderDashStyle = Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            m_TLineM.BorderColor = System.Drawing.Color.Red;
            m_TLineM.BorderWidth = 1;
            m_TLineM.IntervalOffset = (32.5); // base temp
            m_TLineM.StripWidth = 0;
            m_CA.AxisY.StripLines.Add(m_TLineM);

            m_Chart.ChartAreas.Add(m_CA);

            m_legend.Alignment = System.Drawing.StringAlignment.Center;
            m_legend.BackImageAlignment = Forms.DataVisualization.Charting.ChartImageAlignmentStyle.Bottom;
            m_legend.Docking = Forms.DataVisualization.Charting.Docking.Bottom;
            m_legend.LegendStyle = Forms.DataVisualization.Charting.LegendStyle.Row;
            m_legend.Name = "Legend1";
            m_Chart.Legends.Add(m_legend);

            m_BSeries.ChartType = Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            m_BSeries.Color = System.Drawing.Color.Blue;
            m_BSeries.Name = "Bath";
            m_BSeries.Legend = "Legend1";
            m_BSeries.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;

            m_BSeries.MarkerSize = 2;

            m_HSeries.ChartType = Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            m_HSeries.Color = System.Drawing.Color.Green;
            m_HSeries.Name = "Heater";
            m_HSeries.Legend = "Legend1";
            m_HSeries.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;

            m_Chart.Series.Add(m_BSeries);
            m_Chart.Series.Add(m_HSeries);

            // Both charts share this single menu instance, so its state and texts are the same
            // wherever it is opened.
            m_Chart.ContextMenu = m_ContextMenu;

            host.Child = m_Chart;
            mainGrid.Children.Add(host);
        }

        // Thread-Safety: UI Thread only.
        private void mi_HeaterLine_Click(object? sender, EventArgs e)
        { Settings.HeaterLine = !Settings.HeaterLine; }

        // Thread-Safety: UI Thread only.
        private void mi_PIDGraph_Click(object? sender, EventArgs e)
        { Settings.HeaterPIDGraph = !Settings.HeaterPIDGraph; }

        /// <summary>
        /// Renders the chart to PNG in memory before the dialog opens, so the image is the chart as
        /// it was when the item was clicked; a cancelled dialog simply discards it.
        /// </summary>
        private void mi_Save_Click(object? sender, EventArgs e)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                m_Chart.SaveImage(stream, Forms.DataVisualization.Charting.ChartImageFormat.Png);

                var saveFileDialog1 = new Microsoft.Win32.SaveFileDialog
                {
                    FileName = (Application.Current.Resources["UC_GRH2_Filename"]).ToString(),

                    DefaultExt = ".png"
                };

                if (saveFileDialog1.ShowDialog() == true)
                {
                    // SaveImage leaves the stream at its end, and Bitmap reads from the current
                    // position, so it must be rewound first.
                    stream.Position = 0;
                    // A GDI+ Bitmap built from a stream needs that stream open while it is used,
                    // so the Save must stay inside the using block.
                    System.Drawing.Bitmap bitmap1 = new System.Drawing.Bitmap(stream);

                    bitmap1.Save(saveFileDialog1.FileName);
                }
            }
        }

        /// <summary>
        /// Same render-and-rewind pattern as saving, but in BMP, and the clipboard call also has to
        /// happen before the stream is disposed.
        /// </summary>
        private void mi_Copy_Click(object? sender, EventArgs e)
        {
            using (var stream = new System.IO.MemoryStream())
            {
                m_Chart.SaveImage(stream, Forms.DataVisualization.Charting.ChartImageFormat.Bmp);

                stream.Position = 0;
                Forms.Clipboard.SetImage(new System.Drawing.Bitmap(stream));
            }
        }

        private void RemoveHeater()
        { m_Chart.Series.Remove(m_HSeries); }

        /// <summary>
        /// Removing first keeps the series from being added to the collection a second time, and
        /// re-adding places it last in drawing order.
        /// </summary>
        private void AddHeater()
        {
            m_Chart.Series.Remove(m_HSeries);
            m_Chart.Series.Add(m_HSeries);
        }

        /// <summary>
        /// Builds the PID chart in a second host placed in row 1 of mainGrid; its Y range is fixed
        /// at -1 to 1 in 0.5 steps, with dashed reference lines at 0 and 1.
        /// </summary>
        private void AT_Graph()
        {
            host2 = new Forms.Integration.WindowsFormsHost();

            m_CA2.AxisX.Title = "Time";
            m_CA2.AxisX.LabelStyle.Format = "hh:mm";
            m_CA2.AxisX.MajorGrid.LineDashStyle = Forms.DataVisualization.Charting.ChartDashStyle.Dot;
            m_CA2.AxisX.MajorGrid.LineColor = System.Drawing.Color.DimGray;
            m_CA2.AxisX.IntervalType = Forms.DataVisualization.Charting.DateTimeIntervalType.Minutes;
            m_CA2.AxisX.Interval = 1;

            m_CA2.AxisY.Minimum = -1;
            m_CA2.AxisY.Maximum = 1;
            m_CA2.AxisY.IsStartedFromZero = true;
            m_CA2.AxisY.Interval = 0.5;
            m_CA2.AxisY.MajorGrid.LineDashStyle = Forms.DataVisualization.Charting.ChartDashStyle.Dot;

            m_Chart2.ChartAreas.Add(m_CA2);

            m_legend2.Alignment = System.Drawing.StringAlignment.Center;
            m_legend2.BackImageAlignment = Forms.DataVisualization.Charting.ChartImageAlignmentStyle.Bottom;
            m_legend2.Docking = Forms.DataVisualization.Charting.Docking.Bottom;
            m_legend2.LegendStyle = Forms.DataVisualization.Charting.LegendStyle.Row;
            m_legend2.Name = "Legend2";
            m_Chart2.Legends.Add(m_legend2);

            m_RSeries.ChartType = Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            m_RSeries.Color = System.Drawing.Color.Red;
            m_RSeries.Name = "R";
            m_RSeries.Legend = "Legend2";
            m_RSeries.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            m_RSeries.MarkerSize = 2;

            m_PSeries.ChartType = Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            m_PSeries.Color = System.Drawing.Color.Orange;
            m_PSeries.Name = "P";
            m_PSeries.Legend = "Legend2";
            m_PSeries.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            m_PSeries.MarkerSize = 2;

            m_ISeries.ChartType = Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            m_ISeries.Color = System.Drawing.Color.Green;
            m_ISeries.Name = "I";
            m_ISeries.Legend = "Legend2";
            m_ISeries.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            m_ISeries.MarkerSize = 2;

            m_DSeries.ChartType = Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            m_DSeries.Color = System.Drawing.Color.HotPink;
            m_DSeries.Name = "D";
            m_DSeries.Legend = "Legend2";
            m_DSeries.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            m_DSeries.MarkerSize = 2;

            m_0Line.BorderDashStyle = Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            m_0Line.BorderColor = System.Drawing.Color.Black;
            m_0Line.BorderWidth = 2;
            m_0Line.IntervalOffset = 0;
            m_0Line.StripWidth = 0;
            m_CA2.AxisY.StripLines.Add(m_0Line);

            m_1Line.BorderDashStyle = Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            m_1Line.BorderColor = System.Drawing.Color.Black;
            m_1Line.BorderWidth = 2;
            m_1Line.IntervalOffset = 1;
            m_1Line.StripWidth = 0;
            m_CA2.AxisY.StripLines.Add(m_1Line);

            m_Chart2.Series.Add(m_RSeries);
            m_Chart2.Series.Add(m_PSeries);
            m_Chart2.Series.Add(m_ISeries);
            m_Chart2.Series.Add(m_DSeries);

            m_Chart2.ContextMenu = m_ContextMenu;

            host2.Child = m_Chart2;
            // AddPoint shows or hides this chart by setting rowPID to 4 star or 0 star rather than
            // removing the host.
            Grid.SetRow(host2, 1);
            mainGrid.Children.Add(host2);
        }

        /// <summary>
        /// Queued to the dispatcher, so the texts change after the current call returns. A missing
        /// resource key makes the indexer return null and ToString throw inside the queued action.
        /// </summary>
        private void SetText()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                m_CA.AxisX.Title = (Application.Current.Resources["UC_GRH2_Time"]).ToString();
                m_CA2.AxisX.Title = (Application.Current.Resources["UC_GRH2_Time"]).ToString();
                // The unit suffix is taken from Core at the moment this runs.
                m_CA.AxisY.Title = (Application.Current.Resources["UC_GRH2_Temperature"]).ToString() + " (" + Core.HeaterUnits() + ")";

                m_TLine.Text = (Application.Current.Resources["UC_GRH2_Target"]).ToString();
                // Renaming a series changes its legend text. The names must stay distinct because
                // they identify series within a chart.
                m_BSeries.Name = (Application.Current.Resources["UC_GRH2_Bath"]).ToString();
                m_HSeries.Name = (Application.Current.Resources["UC_GRH2_Heater"]).ToString();

                m_HeaterLineMenuItem.Text = (Application.Current.Resources["UC_GRH2_HeaterLine"]).ToString();
                m_PIDGraphMenuItem.Text = (Application.Current.Resources["UC_GRH2_PIDGraph"]).ToString();
                m_SaveMenuItem.Text = (Application.Current.Resources["UC_GRH2_SaveImage"]).ToString();
                m_CopyMenuItem.Text = (Application.Current.Resources["UC_GRH2_CopyImage"]).ToString();
            }));
        }

        /// <summary>
        /// Any card that is not a Heater2Card is ignored. The handler is attached before the
        /// history loads, and new values go through the dispatcher queue, so none are lost between
        /// the two.
        /// </summary>
        public void Connect2Card(Card TheCard)
        {
            if (TheCard is Heater2Card)
            {
                DisplayCard = (Heater2Card)TheCard;
                DisplayCard.NewValues += NewValue;
                loadHistory();
            }
        }

        /// <summary>
        /// Iterates a copy of GetHistory's result into a new list, so the loop walks that snapshot
        /// and not the card's own collection; it runs synchronously on the caller's thread.
        /// </summary>
        private void loadHistory()
        {
            foreach (Heater2Point p in new List<Heater2Point>(DisplayCard.GetHistory()))
            { AddPoint(p); }
        }

        /// <summary>
        /// Example for a first point with bath 25 and heater 30 in C: CurrentMin is seeded to 25,
        /// CurrentMax rises from 0 to 30, the axis minimum becomes ToInt32(24) = 24 and the maximum
        /// ToInt32(31) = 31. Convert.ToInt32 rounds half to even, so a CurrentMin of 24.5 gives
        /// ToInt32(23.5) = 24.
        /// </summary>
        private void AddPoint(Heater2Point point)
        {
            lock (_Lock)
            {
                if (CurrentMinNotSet)
                {
                    CurrentMin = point.BathInUnits(_CurrentUnits);
                    CurrentMinNotSet = false;
                }

                if (point.BathInUnits(_CurrentUnits) < CurrentMin) { CurrentMin = point.BathInUnits(_CurrentUnits); }

                if (point.HeaterInUnits(_CurrentUnits) < CurrentMin) { CurrentMin = point.HeaterInUnits(_CurrentUnits); }

                if (point.BathInUnits(_CurrentUnits) > CurrentMax) { CurrentMax = point.BathInUnits(_CurrentUnits); }

                if (point.HeaterInUnits(_CurrentUnits) > CurrentMax) { CurrentMax = point.HeaterInUnits(_CurrentUnits); }

                m_BSeries.Points.AddXY(point.Time, point.BathInUnits(_CurrentUnits));
                m_HSeries.Points.AddXY(point.Time, point.HeaterInUnits(_CurrentUnits));

                m_RSeries.Points.AddXY(point.Time, point.R);
                m_PSeries.Points.AddXY(point.Time, point.P);
                m_ISeries.Points.AddXY(point.Time, point.I);
                m_DSeries.Points.AddXY(point.Time, point.D);

                // set minimum and maximums.
                if (CurrentMin > 2 || CurrentMin < 0)
                { m_CA.AxisY.Minimum = System.Convert.ToInt32(CurrentMin - 1); }
                else
                { m_CA.AxisY.Minimum = 0; }

                m_CA.AxisY.Maximum = System.Convert.ToInt32(CurrentMax + 1);

                // The target comes from the card on every point, so a changed target shows up with
                // the next reading.
                m_TLine.IntervalOffset = DisplayCard.TargetTemperature; // 1st strip line is for target temp line
                m_TLineP.IntervalOffset = (DisplayCard.TargetTemperature + 0.5);
                m_TLineM.IntervalOffset = (DisplayCard.TargetTemperature - 0.5);

                // show heater temp line
                if (Settings.HeaterLine && !m_Chart.Series.Contains(m_HSeries))
                { m_Chart.Series.Add(m_HSeries); }
                else if (!Settings.HeaterLine && m_Chart.Series.Contains(m_HSeries))
                { m_Chart.Series.Remove(m_HSeries); }

                // show PID graph
                if (Settings.HeaterPIDGraph)
                { rowPID.Height = new GridLength(4, GridUnitType.Star); }
                else
                { rowPID.Height = new GridLength(0, GridUnitType.Star); }

                // set time window.
                if (Settings.HeaterGraphScroll != 0)
                {
                    // A changed scroll value first resets the window to _Start, and the next check
                    // narrows it again if enough time has passed.
                    if (_DisplayedScroll != Settings.HeaterGraphScroll) { m_CA.AxisX.Minimum = _Start.ToOADate(); }
                    if (_Start.AddSeconds(60 * Settings.HeaterGraphScroll) < DateTime.Now)
                    { m_CA.AxisX.Minimum = DateTime.Now.AddSeconds(-60 * Settings.HeaterGraphScroll).ToOADate(); }
                }
                else
                { m_CA.AxisX.Minimum = _Start.ToOADate(); }

                _DisplayedScroll = Settings.HeaterGraphScroll;

            }
        }

        private void CoreUnitsChanged(object? sender, EventArgs e)
        { ChangeUnits(Core.HUnits); }

        private void ChangeUnits(HeaterUnits to)
        {
            lock (_Lock)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Fahrenheit spans about 1.8 times as many degrees, so the gridline step
                    // doubles to keep the label count similar.
                    if (to == HeaterUnits.F)
                    { m_CA.AxisY.Interval = 2; }
                    else
                    { m_CA.AxisY.Interval = 1; }

                    // Before the first point the extremes hold no data, so they are left alone.
                    if (!CurrentMinNotSet)
                    {
                        CurrentMin = UnitConvert.Temperature(_CurrentUnits, to, CurrentMin);
                        CurrentMax = UnitConvert.Temperature(_CurrentUnits, to, CurrentMax);
                    }

                    foreach (Forms.DataVisualization.Charting.DataPoint Point in m_HSeries.Points)
                    { Point.YValues[0] = UnitConvert.Temperature(_CurrentUnits, to, Point.YValues.First()); }

                    foreach (Forms.DataVisualization.Charting.DataPoint Point in m_BSeries.Points)
                    { Point.YValues[0] = UnitConvert.Temperature(_CurrentUnits, to, Point.YValues.First()); }

                    _CurrentUnits = to;
                }));
            }
        }

        /// <summary>
        /// The card may raise NewValues on another thread. BeginInvoke moves AddPoint onto the UI
        /// thread, so the charts are only touched there, and points are added in the order they
        /// were queued.
        /// </summary>
        private void NewValue(object? sender, Heater2NewValueEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                AddPoint(e.Data);
            }), null);
        }

    }
}
