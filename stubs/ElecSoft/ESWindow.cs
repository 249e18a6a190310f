// Stand-in for ESWindow of the outside library ElecSoft (ElecSoft.UI), which no package registry here serves.
// Written from the program's calls (Windows/WinProtocol.xaml and .xaml.cs): it uses nothing beyond Window.
using System.Windows;

namespace ElecSoft.UI
{
    /// <summary>
    /// Base class of the ElecSoft windows.
    /// </summary>
    public class ESWindow : Window
    {
    }
}
