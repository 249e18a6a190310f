// PLACEHOLDER while MainWindow.xaml and MainWindow.xaml.cs are left out of the build (they need the card classes,
// issue 14's MenuFunctions family and uc_CardContainer, and issue 15's controls): only the members WindowInfo uses,
// so that the start (App -> WindowsControl -> WindowInfo) builds. Delete this file when MainWindow comes into the build.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Obvavia.LLII_Core;

namespace TelleBex
{
    public class MainWindow : Window
    {
        private List<string> ports;

        public MainWindow(Card[] cards, double x, double y, double w, double h, bool max)
        {
            ports = cards.Select(c => c.Port).ToList();
            Left = x;
            Top = y;
            Width = w;
            Height = h;
            WindowControl.Splash = false;
        }

        public event Action<double, double> SizeDataChanged;
        public event Action<bool> MaximizedChanged;
        public event Action<double, double> LocationDataChanged;
        public event Action AtFront;
        public event Action<Card> StartDrag;

        public List<string> Ports() { return ports; }

        public void AddDraggingCard(Card drag) { ports.Add(drag.Port); }

        public void RemoveDraggingCard(Card drag) { ports.Remove(drag.Port); }

        public void ChangeCursor(Cursor c) { }
    }
}
