using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

namespace TelleBex.Windows
{
  /// <summary>
  /// Interaction logic for WinMOC2.xaml
  /// </summary>
  public partial class WinMOC2 : Window
  {
    //this is the card that is going to be displayed.
    private Motion2Card DisplayCard = null;
    /// <summary>
    /// The only speeds the speed list offers. Their order must match the list's items, because the
    /// selected index is used to read them.
    /// </summary>
    double[] SPEEDS = new double[] { 500, 1000, 2000 };
    /// <summary>
    /// default constructor.
    /// </summary>
    public WinMOC2()
    {
      InitializeComponent();
    }
    /// <summary>
    /// Sets the card and connects it to the controls.
    /// </summary>
    /// <param name="TheCard"></param>
    public void Connect2Card(Card TheCard)
    {
      // Cleared first so that a card of another type leaves no card connected; Load runs only for
      // a Motion2Card.
      DisplayCard = null;
      if (TheCard is Motion2Card)
      {
        this.Title = "MOC - " + TheCard.Description;
        Core.Log("MOC Window Connect2Card: " + TheCard.Description);
        DisplayCard = TheCard as Motion2Card;
        Load();
      }
    }
    /// <summary>
    /// Loads new values into the displayed controls.
    /// </summary>
    private void Load()
    {
      txtLift.Text = DisplayCard.ObjLift.ToString();
      // The nearest speed in SPEEDS is chosen, so any stored speed maps to a valid item. For
      // example, 1400 is 900, 400 and 600 away, so 1000 (index 1) is picked. OrderBy keeps ties in
      // order, so 1500 picks 1000.
      double speed = DisplayCard.ObjChangeSpeed;
      //find which speed index corresponds to the smallest distance, always a speed avalibile to the objective for go-to
      cmbSpeed.SelectedIndex = System.Array.IndexOf(SPEEDS,
        SPEEDS.OrderBy((double s) => {return Math.Abs(s - speed);}).First());
      lblOFD.Content = DisplayCard.ObjDisp.ToString();
    }
    /// <summary>
    /// Applies the current settings to the card.
    /// </summary>
    private void Apply()
    {
      double lift;
      // Text that does not parse leaves the card's lift unchanged, but speed and focus depth are
      // still written.
      if (double.TryParse(txtLift.Text, out lift))
      {
        DisplayCard.ObjLift = lift;
      }
      // SelectedIndex must be 0 to 2; Load always sets one of these.
      DisplayCard.ObjChangeSpeed = SPEEDS[cmbSpeed.SelectedIndex];
      // The label holds the text of a number, either from ToString or from the manual input, and
      // it is parsed back here.
      DisplayCard.ObjDisp = Convert.ToDouble(lblOFD.Content);
    }
    /// <summary>
    /// Runs the MOC/OFD calibration procedure, which allows the user to calibrate the objective focus depth
    ///  by using the motor controller to identify the exact position where an objective or condensor
    ///  touches the specimen or specimen chamber. 
    /// </summary>
    private void Calibrate()
    {
      //first calibration, move as far up as you can
      int ObjWhenCalibrate = 0;
      if (MessageBox.Show(Application.Current.Resources["MOC2_S1_Message"].ToString(),
        Application.Current.Resources["MOC2_S1_Title"].ToString(), MessageBoxButton.OKCancel)
        == MessageBoxResult.OK)
      {
        // Step one records the objective in use, then marks the first calibration point.
        ObjWhenCalibrate = DisplayCard.Objective;
        DisplayCard.SetCalibrateObjective();
      }
      else
      {
        return;
      }
      //second calibration, move till it makes contact
      if (MessageBox.Show(Application.Current.Resources["MOC2_S2_Message"].ToString(),
        Application.Current.Resources["MOC2_S2_Title"].ToString(), MessageBoxButton.OKCancel)
        == MessageBoxResult.OK)
      {
        // Repeats the prompt until the user switches objective or cancels. The objective must
        // change between the two SetCalibrateObjective calls. Cancelling returns before
        // CommitCalibrateObjective.
        while (ObjWhenCalibrate == DisplayCard.Objective)
        {
          if (MessageBox.Show(Application.Current.Resources["MOC2_Change_Message"].ToString(),
            Application.Current.Resources["MOC2_S2_Title"].ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Hand)
            != MessageBoxResult.OK)
          {
            return;
          }
        }
        // Second point, then commit; the label is then refreshed from the card's new value.
        DisplayCard.SetCalibrateObjective();
        DisplayCard.CommitCalibrateObjective();
        lblOFD.Content = DisplayCard.ObjDisp.ToString();
      }
      else
      {
        return;
      }
      // The same resource text is used for both the message and the caption.
      MessageBox.Show(Application.Current.Resources["MOC2_Compleate"].ToString(),
        Application.Current.Resources["MOC2_Compleate"].ToString(), MessageBoxButton.OKCancel);
    }

    /// <summary>
    /// Allows the user to manually edit the objective focus depth.
    /// </summary>
    private void SetManualFocus()
    {
      Tuple<string, bool?> result = WindowControl.InputDialog(Application.Current.Resources["MOC2_ManDisp_Title"].ToString(),
        string.Format(Application.Current.Resources["MOC2_ManDisp_Message"].ToString(), Core.MotionUnits()), lblOFD.Content.ToString(),
        InputDialog.InputType_t.NUMERIC);
      // Item2 is true only when the user confirms; false or null leave the focus depth as it was.
      if (result.Item2.GetValueOrDefault())
      {
        lblOFD.Content = result.Item1;
        DisplayCard.ObjDisp = Convert.ToDouble(result.Item1);
      }
    }
    
    /// <summary>
    /// Runs the calibration procedure.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnCal_Click(object sender, RoutedEventArgs e)
    {
      Core.Log("MOC Window Calibration Start");
      this.Calibrate();
    }
    /// <summary>
    /// applies and saves to cards settings.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnApply_Click(object sender, RoutedEventArgs e)
    {
      Core.Log("MOC2 Window Apply Clicked");
      this.Apply();
    }
    /// <summary>
    /// Save settings, then applies and saves to cards settings.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      Core.Log("MOC2 Window OK Clicked");
      // Apply runs before Close so the settings reach the card.
      this.Apply();
      this.Close();
    }
    /// <summary>
    /// cancels out of the window.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      Core.Log("MOC2 Window Cancel Clicked");
      this.Close();
    }
    /// <summary>
    /// Click-to-Edit label to allow the user to manually input the focus depth.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Label_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      Core.Log("MOC2 Window ObjFocus Manual Clicked");
      this.SetManualFocus();
    }

    static PowerStopwatch m_StopWatch = new PowerStopwatch();
    static int m_NumWin = 0;
    private void CloseUseage()
    {
      m_StopWatch.Stop();
    }
    private void Window_Closing(object sender, CancelEventArgs e)
    {
      System.Threading.Interlocked.Decrement(ref m_NumWin);
      // Stops the shared stopwatch and unhooks from Core.Closing once the count is zero or below.
      if (m_NumWin <= 0)
      {
        Core.Closing -= CloseUseage;
        CloseUseage();
      }
    }
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // The stopwatch is static, so only the first load starts it.
      if (!m_StopWatch.IsRunning)
      {
        m_StopWatch.Start();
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
  }
}
