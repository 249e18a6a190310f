using System;
using System.Windows;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

namespace TelleBex.Windows
{
  /// <summary>
  /// Dialog to allow the user to input the step size of the focus controller,
  ///  translator stage or the stage manipulator.  This value is used to determine 
  ///  the minimum distance that motor will attempt to travel on movement operations.
  /// </summary>
  public partial class WinStepSize : Window
  {
    /// <summary>
    /// motor card that is being referenced.
    /// </summary>
    private IMotionCard _Card = null;
    /// <summary>
    /// stores state if input is from the reverse button.
    /// </summary>
    private bool _Reverse = false;
    /// <summary>
    /// Constructor for the class.
    /// </summary>
    public WinStepSize()
    {
      InitializeComponent();
    }
    /// <summary>
    /// Connects the window to a stage card.
    /// </summary>
    /// <param name="card">Stage card to connect</param>
    public void Connect(IMotionCard card)
    {
      _Card = card;
      // The card must also be a Card, because the title lookup needs that cast.
      Title = WindowHelper.GetTitle("W_SS_TitleDesc", (Card)card);
      Refresh();
    }
    /// <summary>
    /// Switch to reversed input, which will input step sizes as negative.
    /// </summary>
    public bool Reverse
    {
      get 
      {
        return _Reverse;
      }
      set 
      {
        _Reverse = value;
        // The checkbox is updated later on the UI thread, so the setter can be called from any
        // thread. IsChecked may lag behind _Reverse until the dispatcher runs.
        this.Dispatcher.BeginInvoke(new Action(
        delegate()
        {
          btnReverse.IsChecked = _Reverse;
        }));
      }
    }
    /// <summary>
    /// Reloads new data into the window, for example when card is changed.
    /// </summary>
    public void Refresh()
    {
      if (_Card != null)
      {
        // The sign of StepSize holds the direction. The box shows only the size, and Reverse holds
        // the sign; for example -2.5 shows as 2.5 with Reverse checked.
        if (_Card.StepSize < 0)
        {
          stbSize.TextContent = UnitConvert.PrintMicronsToUnits(Math.Abs(_Card.StepSize));
          Reverse = true;
        }
        else
        {
          stbSize.TextContent = UnitConvert.PrintMicronsToUnits(_Card.StepSize);
          Reverse = false;
        }
        // Focus and select-all let typing replace the old value at once.
        stbSize.Focus();
        stbSize.SelectAll();
      }
    }
    /// <summary>
    /// Set the step size of the Focus Controller, Translator Stage
    /// or the Stage Manipulator.  This controls the minimum distance that
    /// the motor will attempt to travel upon movement operations.
    /// </summary>
    public void SetStepSize()
    {
      double um = stbSize.MicronValue;
      // The checkbox is read here, not _Reverse; a null IsChecked counts as not reversed.
      if (btnReverse.IsChecked.GetValueOrDefault())
      {
        um = -um;
      }
      // Needs Connect to have been called; _Card is null until then.
      _Card.StepSize = um;
      Close();
    }
    /// <summary>
    /// Handles the "enter" key-press in the step size text box.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void stbSize_EnterPressed(object sender, EventArgs e)
    {
      SetStepSize();
    }
    /// <summary>
    /// Handles "Click" events for the "OK" button.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      SetStepSize();
    }
    /// <summary>
    /// Handles "Click" events for the "Cancel" button.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    public static void InputStepSize(IMotionCard card)
    {
      WinStepSize winStepSize = new WinStepSize();
      winStepSize.Connect(card);
      // Modal: this returns only after the window is closed.
      winStepSize.ShowDialog();
    }
  }
}
