using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

namespace TelleBex.Windows
{
  /// <summary>
  /// Interaction logic for WinPerfusionSpeeds.xaml
  /// </summary>
  public partial class WinPerfusionSpeeds : Window
  {
    //this is the card that is going to be displayed.
    private PerfusionCard DisplayCard = null;
    private double?[] values = new double?[8];
    public WinPerfusionSpeeds()
    {
      InitializeComponent();
      // The first window of this type hooks CloseUseage to Core.Closing; the count is shared by
      // all instances.
      if (m_NumWin == 0)
      {
        Core.Closing += CloseUseage;
      }
      Interlocked.Increment(ref m_NumWin);
    }
    /// <summary>
    /// Sets the card and connects it to the display window.
    /// </summary>
    /// <param name="TheCard"></param>
    public void Connect2Card(Card TheCard)
    {
      // Only a PerfusionCard fills the fields; any other card leaves DisplayCard as it was.
      if (TheCard is PerfusionCard && TheCard != null)
      {
        this.Title = WindowHelper.GetTitle("W_PS_TitleDesc", TheCard);
        DisplayCard = TheCard as PerfusionCard;
        // Stored speeds are in the card's pump units. MlMinEquation turns each into mL/min, shown
        // with one decimal place. Slots 0 to 3 match boxes 1 to 4.
        txtSpeed1.Text = DisplayCard.MlMinEquation(DisplayCard.GetStoredSpeed(0)).ToString("0.0");
        txtSpeed2.Text = DisplayCard.MlMinEquation(DisplayCard.GetStoredSpeed(1)).ToString("0.0");
        txtSpeed3.Text = DisplayCard.MlMinEquation(DisplayCard.GetStoredSpeed(2)).ToString("0.0");
        txtSpeed4.Text = DisplayCard.MlMinEquation(DisplayCard.GetStoredSpeed(3)).ToString("0.0");

      }
    }
    /// <summary>
    /// Hides/Shows a row on the window
    /// </summary>
    /// <param name="row">Row index to change</param>
    /// <param name="hide">True to hide, False to show</param>
    private void HideRow(ushort row, bool hide)
    {
      // Row returns null for any row outside 1 to 4; rows are numbered from 1.
      var u = this.Row(row);
      if (hide)
      {
        // A height of 0 hides the row; 25 restores its fixed height.
        u.Height = new GridLength(0);
      }
      else
      {
        u.Height = new GridLength(25);
      }
    }
    /// <summary>
    /// Returns the Row reference.
    /// </summary>
    private RowDefinition Row(ushort row)
    {
      switch (row)
      {
        case 1:
          return row1;
        case 2:
          return row2;
        case 3:
          return row3;
        case 4:
          return row4;
        default:
          return null;
      }
    }
    /// <summary>
    /// When a keypress is made in a textbox automatically check if the text input is numeric.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextBoxDouble_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
      // CheckIsNumeric may already mark the input as handled; the check below also blocks a second
      // period.
      UI_Classes.ValidationFunctions.CheckIsNumeric(e);
      //check for more than one decimal point
      if (UI_Classes.ValidationFunctions.NumberOfPeriods((sender as TextBox).Text) != 0 && e.Text == ".")
      { e.Handled = true; }
    }
    /// <summary>
    /// Converts the speed from mL/min to a custom set value, and sends it to the card, while storing it in the profile.
    /// </summary>
    /// <param name="i"></param>
    /// <param name="text"></param>
    private void SendSpeed(int i, string text)
    {
      // A blank box stores 0. Other text is read as mL/min and passed through PumpSpeedEquation
      // before it is stored.
      if (!string.IsNullOrWhiteSpace(text))
      {
        DisplayCard.SetStoredSpeed(i, DisplayCard.PumpSpeedEquation(Convert.ToDouble(text)));
      }
      else
      {
        DisplayCard.SetStoredSpeed(i, 0);
      }
    }
    /// <summary>
    /// Button to Send the values to the engines then closes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // With no card connected the button does nothing and the window stays open.
      if (DisplayCard is PerfusionCard)
      {
        // Slot indexes 0 to 3 must match the boxes filled in Connect2Card.
        SendSpeed(0, this.txtSpeed1.Text);
        SendSpeed(1, this.txtSpeed2.Text);
        SendSpeed(2, this.txtSpeed3.Text);
        SendSpeed(3, this.txtSpeed4.Text);
        this.Close();
      }
    }
    bool _closed = false;
    public bool WindowClosed()
    {
      return _closed;
    }
    private void Window_Closed(object sender, EventArgs e)
    {
      _closed = true;
    }
    static PowerStopwatch m_StopWatch = new PowerStopwatch();
    static int m_NumWin = 0;
    private void CloseUseage()
    {
      m_StopWatch.Stop();
    }
    private void Window_Closing(object sender, CancelEventArgs e)
    {
      Core.Log("Closing PerfusionSpeeds Window");
      Interlocked.Decrement(ref m_NumWin);
      // The last window to close unhooks from Core.Closing and stops the shared stopwatch.
      if (m_NumWin <= 0)
      {
        Core.Closing -= CloseUseage;
        CloseUseage();
      }
    }
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // The stopwatch is static, so only the first window to load starts it.
      if (!m_StopWatch.IsRunning)
      {
        m_StopWatch.Start();
      }
    }
  }
}
