/*
 * Shows a startup splash window whose progress bar follows Finder, and which can switch to an
 * update panel or a no-cards panel that each hold a calling thread on a ManualResetEvent until the
 * user picks an action. A 10 ms DispatcherTimer copies Finder.Total and Finder.Progress into the
 * splash bar and closes the window once WindowControl.Splash turns false. StartUpdate subscribes
 * to the Updater's events and, if it has items, shows the start-update panel bound to the
 * updater's Progress and Status. WhileUpdating must come after StartUpdate and blocks until Finish
 * or a confirmed close. NoCards shows its panel and returns true for Retry or false for Demo.
 * Every visibility change is queued through Dispatcher.BeginInvoke, so these methods can be called
 * from a thread other than the window's.
 */
using MaterialDesignThemes.Wpf;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Find;
using Obvavia.Update;
using Obvavia.Update.Util;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace TelleBex {
  /// <summary>
  /// Interaction logic for WinSplash.xaml
  /// </summary>
  public partial class WinSplash : Window {
    /// <summary>
    /// Polls Finder every 10 ms (interval set in the constructor) to refresh the splash bar and
    /// check whether the splash should close.
    /// </summary>
    DispatcherTimer Timer = new DispatcherTimer();
    private Updater _Updater;
    /// <summary>
    /// Created in StartUpdate and set by btnFinish or a confirmed lblClose; WhileUpdating waits on
    /// it.
    /// </summary>
    private ManualResetEvent _WhileUpdating;
    /// <summary>
    /// Value returned by NoCards: Retry sets it to true, Demo sets it to false.
    /// </summary>
    private bool _NoCardsRetry = true;
    /// <summary>
    /// Replaced by a new unsignalled event on each NoCards call and set by the Retry or Demo
    /// button.
    /// </summary>
    private ManualResetEvent _WhileNoCards;

    public WinSplash() {
      InitializeComponent();

      SplashUI();

      Timer.Interval = new TimeSpan(0, 0, 0, 0, 10);
      Timer.Tick += Timer_Tick;
      Timer.Start();

      // CenterWindow takes the window's own size and returns the position as (Left, Top).
      Tuple<double, double> Pos = TelleBex.UI_Classes.UI_Util.CenterWindow(Width, Height);
      Left = Pos.Item1;
      Top = Pos.Item2;

      Version Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
      lblVersion.Content = Version.ToString() + " " + Properties.Settings.Default.VersionExtra;
    }

    private void Timer_Tick(object sender, EventArgs e) {
      // With Total at 0 the maximum is set to 1 so the bar still has a range; a Progress of 0 then
      // draws as 0 of 1, an empty bar.
      if (Finder.Total == 0) {
        prgSplash.Maximum = 1;
      } else {
        prgSplash.Maximum = Finder.Total;
      }

      prgSplash.Value = Finder.Progress;
      // The window does not decide when to close itself; it only reacts to the shared
      // WindowControl.Splash flag.
      if (!WindowControl.Splash) {
        this.Close();
      }
    }

    /// <summary>
    /// start the update
    /// </summary>
    public void StartUpdate(Updater updater) {
      Core.Log(updater.ToString());
      _Updater = updater;
      _WhileUpdating = new ManualResetEvent(false);
      _Updater.PowerCycleNeeded += _Updater_PowerCycleNeeded;
      _Updater.Complete += _Updater_Complete;
      _Updater.Updating += _Updater_Updating;

      // Only an updater with at least one item switches the window away from the splash view;
      // otherwise the splash stays as it is.
      if (updater != null && updater.Count() > 0) {
        UpdateUI();
        StartUpdateUI();
        SetBindings();
      }
    }

    /// <summary>
    /// wait for update to be completed
    /// </summary>
    public void WhileUpdating() {
      // The buttons that set this event run on the window's thread, so this wait is meant for
      // another thread.
      _WhileUpdating.WaitOne();
    }

    /// <summary>
    /// show the splash ui
    /// </summary>
    private void SplashUI() {
      Dispatcher.BeginInvoke((Action)(() => {
        grdUpdate.Visibility = Visibility.Collapsed;
        grdSplash.Visibility = Visibility.Visible;
        grdNoCards.Visibility = Visibility.Collapsed;
      }));
    }

    /// <summary>
    /// show the update ui
    /// </summary>
    private void UpdateUI() {
      Dispatcher.BeginInvoke((Action)(() => {
        grdSplash.Visibility = Visibility.Collapsed;
        grdUpdate.Visibility = Visibility.Visible;
        grdNoCards.Visibility = Visibility.Collapsed;
      }));
    }

    /// <summary>
    /// show the no cards ui
    /// </summary>
    private void NoCardsUI() {
      Dispatcher.BeginInvoke((Action)(() => {
        grdSplash.Visibility = Visibility.Collapsed;
        grdUpdate.Visibility = Visibility.Collapsed;
        grdNoCards.Visibility = Visibility.Visible;
      }));
    }

    /// <summary>
    /// update is ready to be started
    /// </summary>
    private void StartUpdateUI() {
      // lblClose is visible only in this state, so the update can be skipped only before it has
      // started.
      Dispatcher.BeginInvoke((Action)(() => {
        lblTitle.Content = Application.Current.Resources["W_SPH_NeedUpdating"].ToString();
        lblClose.Visibility = Visibility.Visible;
        grdStartUpdate.Visibility = Visibility.Visible;
        stkUpdating.Visibility = Visibility.Collapsed;
        stkPowerCycle.Visibility = Visibility.Collapsed;
        grdComplete.Visibility = Visibility.Collapsed;
        grdFailed.Visibility = Visibility.Collapsed;
      }));
    }

    /// <summary>
    /// update is started
    /// </summary>
    private void UpdatingUI() {
      Dispatcher.BeginInvoke((Action)(() => {
        lblTitle.Content = Application.Current.Resources["W_SPH_Updating"].ToString();
        lblClose.Visibility = Visibility.Collapsed;
        grdStartUpdate.Visibility = Visibility.Collapsed;
        stkUpdating.Visibility = Visibility.Visible;
        stkPowerCycle.Visibility = Visibility.Collapsed;
        grdComplete.Visibility = Visibility.Collapsed;
        grdFailed.Visibility = Visibility.Collapsed;
      }));
    }

    /// <summary>
    /// powercycle has been started;
    /// </summary>
    private void PowerCycleUI() {
      Dispatcher.BeginInvoke((Action)(() => {
        lblTitle.Content = Application.Current.Resources["W_SPH_PwrCycle"].ToString();
        lblClose.Visibility = Visibility.Collapsed;
        grdStartUpdate.Visibility = Visibility.Collapsed;
        stkUpdating.Visibility = Visibility.Collapsed;
        stkPowerCycle.Visibility = Visibility.Visible;
        grdComplete.Visibility = Visibility.Collapsed;
        grdFailed.Visibility = Visibility.Collapsed;
      }));
    }

    /// <summary>
    /// update completed
    /// </summary>
    private void CompleteUI() {
      Dispatcher.BeginInvoke((Action)(() => {
        lblTitle.Content = Application.Current.Resources["W_SPH_Complete"].ToString();
        lblClose.Visibility = Visibility.Collapsed;
        grdStartUpdate.Visibility = Visibility.Collapsed;
        stkUpdating.Visibility = Visibility.Collapsed;
        stkPowerCycle.Visibility = Visibility.Collapsed;
        grdComplete.Visibility = Visibility.Visible;
        grdFailed.Visibility = Visibility.Collapsed;
      }));
    }

    /// <summary>
    /// update failed
    /// </summary>
    private void FailedUI() {
      Dispatcher.BeginInvoke((Action)(() => {
        lblTitle.Content = Application.Current.Resources["W_SPH_Failed"].ToString();
        lblClose.Visibility = Visibility.Collapsed;
        grdStartUpdate.Visibility = Visibility.Collapsed;
        stkUpdating.Visibility = Visibility.Collapsed;
        stkPowerCycle.Visibility = Visibility.Collapsed;
        grdComplete.Visibility = Visibility.Collapsed;
        grdFailed.Visibility = Visibility.Visible;
      }));
    }

    /// <summary>
    /// bind the updater
    /// </summary>
    private void SetBindings() {
      // OneWay bindings let prgUpdate and lblStatus follow the updater's Progress and Status with
      // no code in this window.
      Dispatcher.BeginInvoke((Action)(() => {
        Binding ValBind = new Binding("Progress");
        ValBind.Mode = BindingMode.OneWay;
        ValBind.Source = _Updater;
        BindingOperations.SetBinding(prgUpdate, ProgressBar.ValueProperty, ValBind);

        Binding StatBind = new Binding("Status");
        StatBind.Mode = BindingMode.OneWay;
        StatBind.Source = _Updater;
        BindingOperations.SetBinding(lblStatus, Label.ContentProperty, StatBind);
      }));
    }

    /// <summary>
    /// close the splash
    /// </summary>
    private void lblClose_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
      // Only OK releases the waiting thread; Cancel leaves the update panel on screen.
      if (MessageBox.Show(Application.Current.Resources["W_SPH_NotUpdatedSureMessage"].ToString(), Application.Current.Resources["W_SPH_NotUpdatedSureTitle"].ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK) {
        // Resets Finder.Progress so the splash bar starts again from zero when the splash view
        // comes back.
        Finder.Progress = 0;
        SplashUI();
        _WhileUpdating.Set();
      }
    }

    private void btnFinish_Click(object sender, RoutedEventArgs e) {
      Finder.Progress = 0;
      SplashUI();
      _WhileUpdating.Set();
    }

    private void btnStart_Click(object sender, RoutedEventArgs e) {
      // The view switches to the updating panel right away instead of waiting for the Updating
      // event, which leads to the same view.
      if(_Updater != null) {
        _Updater.Start();
        UpdatingUI();
      }
    }

    private void _Updater_Updating(object sender, EventArgs e) {
      UpdatingUI();
    }

    private void _Updater_PowerCycleNeeded(object sender, EventArgs e) {
      PowerCycleUI();
    }

    private void _Updater_Complete(object sender, EventArgs e) {
      // Each error gets its own queued label, and FailedUI is queued after all of them. Example:
      // Port 2, Code 26 and Message "x" are shown as "2 - 0x1A: x", with the code printed in hex.
      var Errors = _Updater.Errors;
      if (Errors.Count() > 0) { // have errors, display
        foreach (UpdateError Error in Errors) {
          Dispatcher.BeginInvoke((Action)(() => {
            Label lbl = new Label();
            lbl.Content = String.Format("{0} - 0x{1:X}: {2}", Error.Port, Error.Code, Error.Message);
            lbl.Style = (Style)Resources["BulletLabel"];
            stkErrors.Children.Add(lbl);
          }));
        }
        FailedUI();
      }else { // no errors, display
        CompleteUI();
      }
    }

    private void btnRetry_Click(object sender, RoutedEventArgs e) {
      // Retry restores the splash view and releases NoCards with true.
      Finder.Progress = 0;
      _NoCardsRetry = true;
      SplashUI();
      _WhileNoCards.Set();
    }

    private void btnDemo_Click(object sender, RoutedEventArgs e) {
      // Demo releases NoCards with false; Finder.Progress is left as it was.
      _NoCardsRetry = false;
      SplashUI();
      _WhileNoCards.Set();
    }

    private void btnClose_Click(object sender, RoutedEventArgs e) {
      // Ends the process after Core.Close, so no thread waiting in NoCards or WhileUpdating ever
      // returns.
      Core.Close();
      System.Environment.Exit(0);
    }

    /// <summary>
    /// handle no cards
    /// </summary>
    public bool NoCards() {
      // A fresh event on each call means a Set from an earlier call cannot release this wait.
      _WhileNoCards = new ManualResetEvent(false);
      NoCardsUI();
      // Blocks the caller until Retry or Demo sets the event.
      _WhileNoCards.WaitOne();
      return _NoCardsRetry;
    }
  }
}
