/*
 * Shows a release-notes HTML page from the working directory in a browser control, and closes
 * itself at once if that file is absent. A static counter shared by all instances tracks open
 * windows: the first one subscribes to Core.Closing, and when the last one closes it unsubscribes
 * and stops a shared stopwatch started on first load.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

namespace TelleBex.Windows
{
  /// <summary>
  /// Interaction logic for WinReleaseNotes.xaml
  /// </summary>
  public partial class WinReleaseNotes : Window
  {
    public WinReleaseNotes()
    {
      InitializeComponent();
      // The check runs before the increment, so only the first open window adds the handler.
      if (m_NumWin == 0)
      {
        Core.Closing += CloseUseage;
      }
      Interlocked.Increment(ref m_NumWin);
      if (File.Exists(Path.GetFullPath("ReleaseNotes.html")))
      {
        browser.Source = new Uri(Path.GetFullPath("ReleaseNotes.html"));
        this.Show();
      }
      else
      {
        this.Close();
      }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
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
      Core.Log("Closing ReleaseNotes Window");
      Interlocked.Decrement(ref m_NumWin);
      // The last window to close detaches the handler and stops the stopwatch itself.
      if (m_NumWin <= 0)
      {
        Core.Closing -= CloseUseage;
        CloseUseage();
      }
    }
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Later windows keep the shared stopwatch running instead of restarting it.
      if (!m_StopWatch.IsRunning)
      {
        m_StopWatch.Start();
      }
    }
  }
}
