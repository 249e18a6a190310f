/*
 * Edits the settings of one TTL line (1, 2 or 3, chosen by the Line dependency property) of a
 * Motion2Card through radio buttons, combo boxes and text fields. Load copies the card's fields
 * for that line into the controls, and Apply reads the controls back in one Dispatcher.Invoke and
 * writes them to the card. The Off/In/Out radios pick a layout through View, which shows either
 * the input or the output fields. View runs only after UserControl_Loaded has set started. Setting
 * Line also renames the radio group, so each line's control keeps its own choice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelleBex.UI_Classes;

using Obvavia.LLII_Core;

namespace TelleBex.User_Controls.Settings
{
    public partial class uC_TTL : UserControl
    {
        /// <summary>
        /// The change callback runs SetLine whenever Line is assigned, whether from XAML or from
        /// code, so the label and the radio group names always follow the line number.
        /// </summary>
        public static readonly DependencyProperty LineProperty =
        DependencyProperty.Register("Line", typeof(UInt16), typeof(uC_TTL),
        new FrameworkPropertyMetadata(new PropertyChangedCallback(OnLinePropertyChanged)));

        /// <summary>
        /// Stays false until UserControl_Loaded runs, so Checked events raised before then do not
        /// call View. The Loaded handler then calls View once for whichever radio is checked.
        /// </summary>
        bool started;

        public uC_TTL()
        {
            InitializeComponent();
        }

        /// <summary>
        /// On is true whenever Off is not checked, and a null IsChecked counts as not checked.
        /// Setting true only clears Off and checks neither In nor Out, so the group can end up with
        /// no radio checked.
        /// </summary>
        public bool On
        {
            get
            {
                return !(rdoOff.IsChecked ?? false);
            }

            set
            {
                if (value)
                    rdoOff.IsChecked = false;
                else
                    rdoOff.IsChecked = true;
            }
        }

        /// <summary>
        /// True only while In is checked. Setting false just unchecks In and does not select Out or
        /// Off.
        /// </summary>
        public bool Input
        {
            get
            {
                return rdoIn.IsChecked ?? false;
            }

            set
            {
                if (value)
                    rdoIn.IsChecked = true;
                else
                    rdoIn.IsChecked = false;
            }
        }

        /// <summary>
        /// Index 0 means falling, and every other index reads as rising, including -1 when nothing
        /// is selected.
        /// </summary>
        public Motion2Card.EdgeMode Edge
        {
            get
            {
                if (cmbEdge.SelectedIndex == 0)
                    return Motion2Card.EdgeMode.FALLING;

                return Motion2Card.EdgeMode.RISING;
            }

            set
            {
                if (value == Motion2Card.EdgeMode.FALLING)
                    cmbEdge.SelectedIndex = 0;
                else
                    cmbEdge.SelectedIndex = 1;
            }
        }
        /// <summary>
        /// Indexes 0–3 map to fixed codes, index 4 returns the free text typed in txtOther, and no
        /// selection returns an empty string. In the setter, any string that is not one of the four
        /// codes, including an empty one, selects index 4 and goes into txtOther.
        /// </summary>
        public String InFunction
        {
            get
            {
                if (cmbInFunc.SelectedIndex == 0)
                    return "GOTO";
                if (cmbInFunc.SelectedIndex == 1)
                    return "STEP";
                if (cmbInFunc.SelectedIndex == 2)
                    return "STOP";
                if (cmbInFunc.SelectedIndex == 3)
                    return "SAVE";
                if (cmbInFunc.SelectedIndex == 4)
                    return txtOther.Text;

                return "";
            }

            set
            {
                if (value.Equals("GOTO"))
                    cmbInFunc.SelectedIndex = 0;
                else if (value.Equals("STEP"))
                    cmbInFunc.SelectedIndex = 1;
                else if (value.Equals("STOP"))
                    cmbInFunc.SelectedIndex = 2;
                else if (value.Equals("SAVE"))
                    cmbInFunc.SelectedIndex = 3;
                else
                {
                    cmbInFunc.SelectedIndex = 4;
                    txtOther.Text = value;
                }
            }
        }
        /// <summary>
        /// Maps the combo index to a numeric output code, so index 3 gives 11, and no selection
        /// gives 0. The setter sends unknown codes to index 0, so writing 0 and reading it back
        /// gives 2.
        /// </summary>
        public UInt16 OutFunction
        {
            get
            {
                switch (cmbOutFunc.SelectedIndex)
                {
                    case 0: return 2;
                    case 1: return 5;
                    case 2: return 9;
                    case 3: return 11;
                    case 4: return 15;
                    case 5: return 1;
                    default: return 0;
                }
            }

            set
            {
                switch (value)
                {
                    case 2: cmbOutFunc.SelectedIndex = 0; break;
                    case 5: cmbOutFunc.SelectedIndex = 1; break;
                    case 9: cmbOutFunc.SelectedIndex = 2; break;
                    case 11: cmbOutFunc.SelectedIndex = 3; break;
                    case 15: cmbOutFunc.SelectedIndex = 4; break;
                    case 1: cmbOutFunc.SelectedIndex = 5; break;
                    default: cmbOutFunc.SelectedIndex = 0; break;
                }
            }
        }
        /// <summary>
        /// Blank or whitespace text reads as 0. Otherwise Convert.ToUInt16 throws an
        /// OverflowException for values below 0 or above 65535.
        /// </summary>
        public UInt16 Time
        {
            get
            {
                if(String.IsNullOrWhiteSpace(stbLength.StringValue))
                {
                    return 0;
                }

                return Convert.ToUInt16(stbLength.NumericValue);
            }

            set
            {
                stbLength.TextContent = value.ToString();
            }
        }
        /// <summary>
        /// The getter reads through Dispatcher.Invoke so that Load and Apply can ask for the line
        /// from another thread. Invoke is synchronous, so the lambda has set value before the
        /// return. The setter calls SetValue directly and so needs the UI thread.
        /// </summary>
        public UInt16 Line
        {
            get
            {
                UInt16 value = 0;
                this.Dispatcher.Invoke(() =>
                {
                    value = (UInt16)GetValue(LineProperty);
                });
                return value;
            }

            set
            {
                SetValue(LineProperty, value);
            }
        }

        /// <summary>
        /// Sets controls directly, so it must run on the UI thread. A Line outside 1–3 leaves the
        /// controls unchanged. Edge and the functions are loaded even when the line is off, so
        /// picking In or Out later shows the card's stored values.
        /// </summary>
        public void Load(Motion2Card card)
        {
            switch(Line)
            {
                case 1:
                    // The Input flag decides which set of card fields, In or Out, fills the shared
                    // Edge combo and whether an active line shows as In or Out.
                    if(card.TTL1Input)
                    {
                        if (card.TTL1On)
                            rdoIn.IsChecked = true;
                        else
                            rdoOff.IsChecked = true;

                        Edge = card.TTL1InEdge;
                        InFunction = card.TTL1InFunction;
                    }
                    else
                    {
                        if (card.TTL1On)
                            rdoOut.IsChecked = true;
                        else
                            rdoOff.IsChecked = true;

                        Edge = card.TTL1OutEdge;
                        OutFunction = card.TTL1OutFunction;
                        Time = card.TTL1OutTime;
                    }
                    break;

                case 2:
                    if (card.TTL2Input)
                    {
                        if (card.TTL2On)
                            rdoIn.IsChecked = true;
                        else
                            rdoOff.IsChecked = true;

                        Edge = card.TTL2InEdge;
                        InFunction = card.TTL2InFunction;
                    }
                    else
                    {
                        if (card.TTL2On)
                            rdoOut.IsChecked = true;
                        else
                            rdoOff.IsChecked = true;

                        Edge = card.TTL2OutEdge;
                        OutFunction = card.TTL2OutFunction;
                        Time = card.TTL2OutTime;
                    }
                    break;

                case 3:
                    if (card.TTL3Input)
                    {
                        if (card.TTL3On)
                            rdoIn.IsChecked = true;
                        else
                            rdoOff.IsChecked = true;

                        Edge = card.TTL3InEdge;
                        InFunction = card.TTL3InFunction;
                    }
                    else
                    {
                        if (card.TTL3On)
                            rdoOut.IsChecked = true;
                        else
                            rdoOff.IsChecked = true;

                        Edge = card.TTL3OutEdge;
                        OutFunction = card.TTL3OutFunction;
                        Time = card.TTL3OutTime;
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes a snapshot of every control value in a single Dispatcher.Invoke and then writes
        /// the card outside the dispatcher, so it can be called from a worker thread.
        /// </summary>
        public void Apply(Motion2Card card)
        {
            bool inChecked = false, outChecked = false;
            Motion2Card.EdgeMode edge = Motion2Card.EdgeMode.FALLING;
            String inFunc = "";
            UInt16 outFunc = 0, outTime = 100;

            this.Dispatcher.Invoke(() =>
            {
                inChecked = rdoIn.IsChecked ?? false;
                outChecked = rdoOut.IsChecked ?? false;
                edge = Edge;
                inFunc = InFunction;
                outFunc = OutFunction;
                outTime = Time;
            });

            // In takes priority over Out if both read as checked. Off sets only the On flag and
            // leaves Input, the edges and the functions on the card as they were, so a later Load
            // shows the earlier direction's settings. Lines outside 1–3 write nothing.
            switch (Line)
            {
                case 1:
                    if(inChecked)
                    {
                        card.TTL1On = true;
                        card.TTL1Input = true;
                        card.TTL1InEdge = edge;
                        card.TTL1InFunction = inFunc;
                    }
                    else if (outChecked)
                    {
                        card.TTL1On = true;
                        card.TTL1Input = false;
                        card.TTL1OutEdge = edge;
                        card.TTL1OutFunction = outFunc;
                        card.TTL1OutTime = outTime;
                    }
                    else
                    {
                        card.TTL1On = false;
                    }
                    break;

                case 2:
                    if (inChecked)
                    {
                        card.TTL2On = true;
                        card.TTL2Input = true;
                        card.TTL2InEdge = edge;
                        card.TTL2InFunction = inFunc;
                    }
                    else if (outChecked)
                    {
                        card.TTL2On = true;
                        card.TTL2Input = false;
                        card.TTL2OutEdge = edge;
                        card.TTL2OutFunction = outFunc;
                        card.TTL2OutTime = outTime;
                    }
                    else
                    {
                        card.TTL2On = false;
                    }
                    break;

                case 3:
                    if (inChecked)
                    {
                        card.TTL3On = true;
                        card.TTL3Input = true;
                        card.TTL3InEdge = edge;
                        card.TTL3InFunction = inFunc;
                    }
                    else if (outChecked)
                    {
                        card.TTL3On = true;
                        card.TTL3Input = false;
                        card.TTL3OutEdge = edge;
                        card.TTL3OutFunction = outFunc;
                        card.TTL3OutTime = outTime;
                    }
                    else
                    {
                        card.TTL3On = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks Off only; edge, functions and time keep their current values.
        /// </summary>
        public void Default()
        {
            On = false;
        }

        /// <summary>
        /// The property is registered only for uC_TTL, so the source is this type, and the new
        /// value is the UInt16 just assigned.
        /// </summary>
        private static void OnLinePropertyChanged(DependencyObject source,
        DependencyPropertyChangedEventArgs e)
        {
            uC_TTL TTL = source as uC_TTL;
            UInt16 line = (UInt16)e.NewValue;
            TTL.SetLine(line);
        }

        /// <summary>
        /// Shared PreviewTextInput handler that passes typed text to
        /// ValidationFunctions.CheckIsInt.
        /// </summary>
        private void TextBoxUInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ValidationFunctions.CheckIsInt(e);
        }

        private void SetLine(UInt16 line)
        {
            lblLine.Content = line.ToString();
            rdoOff.GroupName = "InOut" + line.ToString();
            rdoIn.GroupName = "InOut" + line.ToString();
            rdoOut.GroupName = "InOut" + line.ToString();
        }

        /// <summary>
        /// Mode 0 collapses the edge, function and length/other rows. Mode 1 shows the edge and
        /// input-function rows, plus the Other row only when index 4 is selected. Mode 2 shows the
        /// output function and the length row, and shows lblNA in place of the length field when
        /// the Whilst item is selected.
        /// </summary>
        private void View(int value)
        {
            if(value == 0)
            {
                rwEdge.Height = new GridLength(0);
                rwFunc.Height = new GridLength(0);
                rwLenOther.Height = new GridLength(0);
            }
            else if(value == 1)
            {
                cmbInFunc.Visibility = Visibility.Visible;
                cmbOutFunc.Visibility = Visibility.Hidden;

                rwLenOther.Height = new GridLength(0);
                rwEdge.Height = new GridLength(30);
                rwFunc.Height = new GridLength(30);

                lblOther.Visibility = Visibility.Visible;
                lblLength.Visibility = Visibility.Hidden;
                stkLength.Visibility = Visibility.Hidden;
                txtOther.Visibility = Visibility.Visible;

                if (cmbInFunc.SelectedIndex == 4)
                    rwLenOther.Height = new GridLength(30);
                else
                    rwLenOther.Height = new GridLength(0);
            }
            else
            {
                cmbInFunc.Visibility = Visibility.Hidden;
                cmbOutFunc.Visibility = Visibility.Visible;

                rwLenOther.Height = new GridLength(30);
                rwEdge.Height = new GridLength(30);
                rwFunc.Height = new GridLength(30);

                lblOther.Visibility = Visibility.Hidden;
                lblLength.Visibility = Visibility.Visible;
                txtOther.Visibility = Visibility.Hidden;

                // Compares the selected item by reference with the cbiWhilst item, not by index.
                if (cmbOutFunc.SelectedItem == cbiWhilst)
                {
                    stkLength.Visibility = Visibility.Hidden;
                    lblNA.Visibility = Visibility.Visible;
                }
                else
                {
                    stkLength.Visibility = Visibility.Visible;
                    lblNA.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// The three Checked handlers map Off to mode 0, In to mode 1 and Out to mode 2.
        /// </summary>
        private void rdoOff_Checked(object sender, RoutedEventArgs e)
        {
            if (started)
                View(0);
        }

        private void rdoIn_Checked(object sender, RoutedEventArgs e)
        {
            if(started)
                View(1);
        }

        private void rdoOut_Checked(object sender, RoutedEventArgs e)
        {
            if(started)
                View(2);
        }

        /// <summary>
        /// These run without checking started and set the row from the Other item's selection. View
        /// repeats the same check with index 4 whenever the mode changes.
        /// </summary>
        private void cbiOther_Unselected(object sender, RoutedEventArgs e)
        {
            rwLenOther.Height = new GridLength(0);
        }

        private void cbiOther_Selected(object sender, RoutedEventArgs e)
        {
            rwLenOther.Height = new GridLength(30);
        }

        /// <summary>
        /// Sets started first so later radio changes update the layout. It then matches the layout
        /// to whatever radio Load or XAML left checked, testing Out before In.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            started = true;

            if (rdoOut.IsChecked ?? false)
                View(2);
            else if (rdoIn.IsChecked ?? false)
                View(1);
            else
                View(0);
        }

        /// <summary>
        /// Does the same as View's Whilst branch, so changing the output function switches between
        /// the length field and lblNA at once.
        /// </summary>
        private void cbiWhilst_Unselected(object sender, RoutedEventArgs e)
        {
            stkLength.Visibility = Visibility.Visible;
            lblNA.Visibility = Visibility.Hidden;
        }

        private void cbiWhilst_Selected(object sender, RoutedEventArgs e)
        {
            stkLength.Visibility = Visibility.Hidden;
            lblNA.Visibility = Visibility.Visible;
        }
    }
}
