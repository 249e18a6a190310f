using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using ElecSoft.UI;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

namespace TelleBex.Windows
{
  /// <summary>
  /// Interaction logic for WinProtocol.xaml
  /// </summary>
  public partial class WinProtocol : ESWindow
  {
    /// <summary>
    /// Perfusion card that is being referenced.
    /// </summary>
    private PerfusionCard _Card = null;
    /// <summary>
    /// WinProtocol constructor.
    /// </summary>
    public WinProtocol()
    {
      InitializeComponent();
    }
    /// <summary>
    /// Connects a perfusion card.
    /// </summary>
    /// <param name="card"></param>
    public void Connect2Card(PerfusionCard card)
    {
      _Card = card;
      DataContext = card;//The steps' valves take the card's banks
    }
    /// <summary>
    /// Add a step to the list of steps.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Add_Click(object sender, RoutedEventArgs e)
    {
      (this.Resources["protocol"] as ProtocolStepsView).Add(new ProtocolStep());
    }
    /// <summary>
    /// Move the selected step on step up.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Up_Click(object sender, RoutedEventArgs e)
    {
      // SelectedIndex is -1 with no selection and 0 for the top step; neither can move up, so both
      // return.
      if (list.SelectedIndex <= 0)
      {
        return;
      }
      (this.Resources["protocol"] as ProtocolStepsView).Move(list.SelectedIndex - 1, list.SelectedIndex);
    }
    /// <summary>
    /// Move the selected step down one step.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Down_Click(object sender, RoutedEventArgs e)
    {
      ProtocolStepsView view = (this.Resources["protocol"] as ProtocolStepsView);
      // Returns with no selection or when the last step is selected, since there is no step below
      // it. The pair passed is the neighbour index and then the selected index, the same order
      // Up_Click uses.
      if (list.SelectedIndex < 0 || list.SelectedIndex + 1 >= view.Count)
      {
        return;
      }
      view.Move(list.SelectedIndex + 1, list.SelectedIndex);
    }
    /// <summary>
    /// Delete the selected step, except dont delete the first step.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Delete_Click(object sender, RoutedEventArgs e)
    {
      // Index 0 and no selection (-1) both return, so the first step can never be removed from
      // this window.
      if (list.SelectedIndex <= 0)
      {
        return;
      }
      (this.Resources["protocol"] as ProtocolStepsView).RemoveAt(list.SelectedIndex);
    }
    /// <summary>
    /// Upload the profile to the card.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Upload_Click(object sender, RoutedEventArgs e)
    {
      ProtocolStepsView view = (this.Resources["protocol"] as ProtocolStepsView);
      // The confirmation below shows whether or not a card was connected.
      if (_Card != null)
      {
        _Card.Protocol = view.GetProtocol();
      }
      MessageBox.Show("Protocol successfully uploaded");
    }
    /// <summary>
    /// Play the protocol.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Play_Click(object sender, RoutedEventArgs e)
    {
      // Needs Connect2Card to have been called first; _Card is null until then.
      _Card.Start();
    }
    /// <summary>
    /// stops the protocol.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Stop_Click(object sender, RoutedEventArgs e)
    {
      // Same precondition as Play_Click: _Card is set only by Connect2Card.
      _Card.Stop();
    }
    /// <summary>
    /// Open a protocol from a file.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Open_Click(object sender, RoutedEventArgs e)
    {
      OpenFileDialog dlg = new OpenFileDialog();
      dlg.DefaultExt = ".vcd2";
      dlg.Filter = "Valve Control Data 2 (.vcd2)|*.vcd2";
      bool? result = dlg.ShowDialog();
      // ShowDialog returns null or false when the user cancels; only true goes on to open the
      // file.
      if (result == true)
      {
        // Open document
        string path = dlg.FileName;
        (this.Resources["protocol"] as ProtocolStepsView).Open(path);
      }

    }
    /// <summary>
    /// Save a protocol to a file.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Save_Click(object sender, RoutedEventArgs e)
    {
      SaveFileDialog dlg = new SaveFileDialog();
      dlg.FileName = "Protocol";
      dlg.DefaultExt = ".vcd2";
      dlg.Filter = "Valve Control Data 2 (.vcd2)|*.vcd2";
      // Only true, an accepted dialog, leads to a save.
      bool? result = dlg.ShowDialog();
      if (result == true)
      {
        // Save document
        string filename = dlg.FileName;
        // Saving runs on a background task so the window does not wait for it. The path is held in
        // a local, so the lambda captures the chosen file name.
        Task.Factory.StartNew(()=>{(this.Resources["protocol"] as ProtocolStepsView).Save(filename);} );
      }
    }
  }
}
