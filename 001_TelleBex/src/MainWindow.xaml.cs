/*
 * Hosts device cards as tabs in a main window, one tab per card. Each tab holds a uc_CardContainer
 * and a menu-function object that is picked by card class and keyed by port. The constructor
 * places and sizes the window, recentring it when the saved rectangle fits on no screen, then
 * passes each card to AddCard, which keeps the tab list, the ports list and the static _menuFunc
 * dictionary in step. Motion cards report type changes back here, and the handlers queue AddCard
 * or RemoveDraggingCard on the dispatcher so tabs appear or vanish. A static window count and
 * stopwatch are shared by every instance, and the last window to close stops the stopwatch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using TelleBex.Backend;
using TelleBex.Converters;
using TelleBex.User_Controls;
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using Application = System.Windows.Application;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;


namespace TelleBex
{
    public partial class MainWindow
    {
        /// <summary>
        /// Ports of the hosted cards, kept in the same order as the tabs: AddCard appends, Swap
        /// exchanges entries and RemoveDraggingCard removes them.
        /// </summary>
        private List<string> ports = new List<string>();
        
        /// <summary>
        /// x, y, w and h are the saved window rectangle, and max restores the maximized state;
        /// cards are added in array order, so the first card becomes the first tab.
        /// </summary>
        public MainWindow(Card[] cards, double x, double y, double w, double h, bool max)
        {

            Core.FirstClose += CoreClosing;
            // Only the first window subscribes to Core.Closing, so CloseUseage is registered once
            // however many windows open; Window_Closing removes it when the count drops to zero.
            if (m_NumWin == 0)
            {
                Core.Closing += CloseUseage;
            }

            Interlocked.Increment(ref m_NumWin);

            // InitializeComponent must run before SetBindings and AddCard, because both use the
            // named elements status and tabs that it creates.
            lock (WindowControl.LockHolder.ConstructorLock)
            {
                InitializeComponent();
                SetBindings();
                // If window location initally not in any screen then set in middle of primary screen
                if (!ScreenVisible((int)x, (int)y, (int)w, (int)h))
                {
                    // Centring example: w=800, h=600 on a 1920x1080 primary screen gives x = 960 -
                    // 400 = 560 and y = 540 - 300 = 240.
                    double screenWidth = SystemParameters.PrimaryScreenWidth;
                    double screenHeight = SystemParameters.PrimaryScreenHeight;
                    x = screenWidth / 2 - w / 2;
                    y = screenHeight / 2 - h / 2;
                }

                Left = x;
                Top = y;
                Width = w;
                Height = h;

                if (max)
                {
                    WindowState = WindowState.Maximized;
                }

                Core.Log("Opening Main Window " + x + " " + y + " " + w + " " + h + " " + max);

                foreach (Card card in cards)
                {
                    AddCard(card);
                }

                WindowControl.Splash = false;
            }
            
            // Topmost is set once here and then kept current by Settings_PropertyChanged for as
            // long as the window lives.
            UpdateTopmost();
            LL2Control.Settings.PropertyChanged += Settings_PropertyChanged;
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Of all the settings, only a change to KeepOnTop affects this window.
            if (e.PropertyName.Equals(nameof(LL2Settings.Settings.KeepOnTop)))
            {
                UpdateTopmost();
            }
        }

        private void UpdateTopmost()
        {
            Topmost = LL2Control.Settings.KeepOnTop;
        }

        /// <summary>
        /// Returns the same list object the window keeps changing, so callers see later adds, swaps
        /// and removals.
        /// </summary>
        public List<string> Ports()
        {
            return ports;
        }

        /// <summary>
        /// True only if the whole rectangle lies inside the working area of at least one screen; a
        /// window that is partly off every screen counts as not visible and gets recentred.
        /// </summary>
        private bool ScreenVisible(int x, int y, int w, int h)
        {
            bool ret = false;
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                System.Drawing.Rectangle rec = new System.Drawing.Rectangle(x, y, w, h);
                if (screen.WorkingArea.Contains(rec))
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// The status bar's visibility follows the StatusBar setting through VisibilityConverter;
        /// the binding is one-way, so the window never writes back to the setting.
        /// </summary>
        private void SetBindings()
        {
            Binding statusBinding = new Binding(nameof(LL2Settings.Settings.StatusBar))
            {
                Mode = BindingMode.OneWay,
                Source = LL2Control.Settings,
                Converter = new VisibilityConverter()
            };
            BindingOperations.SetBinding(status, VisibilityProperty, statusBinding);
        }


        #region WM Command
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool InsertMenu(IntPtr hMenu, int wPosition, int wFlags, int wIDNewItem, string lpNewItem);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// Returns IntPtr.Zero until the window has a native handle, which is why the system-menu
        /// setup waits for Window_Loaded.
        /// </summary>
        public IntPtr Handle => new System.Windows.Interop.WindowInteropHelper(this).Handle;

        public const int WM_SYSCOMMAND = 0x0112;

        
        public const int MF_SEPARATOR = 0x0800;
        public const int MF_BYPOSITION = 0x00000400;
        public const int MF_STRING = 0x0;
        


        /// <summary>
        /// Command ID of the added system-menu item; WndProc matches it against the wParam of
        /// WM_SYSCOMMAND.
        /// </summary>
        public const int _DevEnSysMenuID = 1000;


        /// <summary>
        /// Inserts a separator at menu position 5 and the Developer Options item at position 6,
        /// then hooks WndProc so the item's command can be caught.
        /// </summary>
        private void DevMenuLoaded()
        {
            IntPtr systemMenuHandle = GetSystemMenu(Handle, false);

            InsertMenu(systemMenuHandle, 5, MF_BYPOSITION | MF_SEPARATOR, 0x0, string.Empty);
            InsertMenu(systemMenuHandle, 6, MF_BYPOSITION, _DevEnSysMenuID, "Developer Options");

            System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(Handle);
            source.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
        }
        
        /// <summary>
        /// Handles only the Developer Options command; every other message passes through with
        /// handled left unchanged.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND && wParam.ToInt32() == _DevEnSysMenuID)
            {
                Tuple<string,bool?> result = WindowControl.InputDialog("Code", "Enter Code:", "0", InputDialog.InputType_t.UINT);
                // Item2 is true only when the dialog is accepted; a cancelled dialog still marks
                // the message handled, so default system-menu processing is skipped either way.
                if(result.Item2
                 == true)
                {
                    DevMode.Process(Convert.ToUInt32(result.Item1));
                }
                handled = true;
            }
            return IntPtr.Zero;
        }
        #endregion
        
        /// <summary>
        /// Static, so one stopwatch spans all windows; it is started by the first Window_Loaded and
        /// stopped by CloseUseage.
        /// </summary>
        private static PowerStopwatch m_StopWatch = new PowerStopwatch();
        
        /// <summary>
        /// A card still carrying the placeholder text "Description" is shown by the description of
        /// its subtype instead.
        /// </summary>
        private string DescriptionCheck(Card card)
        {
            if (card.Description.Equals("Description"))
            {
                return ((SubType_t)card.Type).ToDescription();
            }

            return card.Description;
        }

        /// <summary>
        /// Number of open main windows, raised in the constructor and lowered in Window_Closing.
        /// </summary>
        private static int m_NumWin = 0;

        /// <summary>
        /// Static and keyed by port, so all windows share one function object per port.
        /// </summary>
        private static Dictionary<string, MenuFunctions> _menuFunc = new Dictionary<string, MenuFunctions>();
        
        public void AddCard(Card card)
        {
            // A condenser gets its own tab only while Core.CondenserOnly is set; otherwise the
            // card is skipped entirely and no tab, port or handler is added.
            if (card.Type == (uint)SubType_t.Condenser && !Core.CondenserOnly)
            {
                return;
            }

            // Motion cards report type changes to this window; RemoveDraggingCard detaches these
            // three handlers when the card's tab goes away.
            if (card is IMotionCard motionCard)
            {
                motionCard.TypeChanged += MainWindow_TypeChanged;
                motionCard.CondenserTypeChanged += MainWindow_CondenserTypeChanged;
                motionCard.SauronTurretTypeChanged += MainWindow_SauronTurretTypeChanged;

                Core.Log("AddCard " + card.Description);
            }

            TabItem tab = new TabItem();
            
            // Two-way binding, so the tab header and the card's Description stay the same text.
            Binding bd = new Binding(nameof(card.Description)) {Mode = BindingMode.TwoWay, Source = card};
            BindingOperations.SetBinding(tab, HeaderedContentControl.HeaderProperty, bd);
            

            // Stays null for card classes not listed below, and that null is still stored and
            // passed to the container.
            MenuFunctions func = null;
            if (card is MotionCard)
            {
                func = new MotionFunctions((MotionCard)card);
            }
            else if (card is Motion2Card)
            {
                func = new Motion2Functions((Motion2Card) card);
            }
            else if (card is HeaterCard)
            {
                func = new HeaterFunctions((HeaterCard)card);
            }
            else if (card is PerfusionCard)
            {
                func = new PerfusionFunctions((PerfusionCard)card);
            }
            else if (card is StAmp2Card)
            {
                func = new StAmpFunctions((StAmp2Card) card);
            }
            else if (card is Heater2Card)
            {
                func = new Heater2Functions((Heater2Card) card);
            }

            try
            {
                // Dictionary.Add throws on a port already present, so the first function
                // registered for a port is kept and later ones are dropped.
                _menuFunc.Add(card.Port, func);
            }
            catch (ArgumentException) { } // duplicate key

            // The port is appended even when the dictionary already held it, so this list stays
            // parallel to the tab order.
            ports.Add(card.Port);



            uc_CardContainer cardContainer = new uc_CardContainer(card,func);
            tab.Content = cardContainer;
            tabs.Items.Add(tab);
        }
        
        /// <summary>
        /// When a card stops being a SauronTurret and becomes anything other than a Condenser, its
        /// tab is queued back onto the dispatcher rather than added inside the event.
        /// </summary>
        private void MainWindow_SauronTurretTypeChanged(object sender, TypeChangedEventArgs e)
        {
            if (e.From == SubType_t.SauronTurret && e.To != SubType_t.Condenser)
            {
                Card card = sender as Card;
                
                Dispatcher.BeginInvoke((Action)(() => AddCard(card)),new object[]{});
            }
        }

        /// <summary>
        /// Mirror of the turret handler: a card leaving Condenser for anything but SauronTurret
        /// gets its tab back.
        /// </summary>
        private void MainWindow_CondenserTypeChanged(object sender, TypeChangedEventArgs e)
        {
            if (e.From == SubType_t.Condenser && e.To != SubType_t.SauronTurret)
            {
                Card card = sender as Card;
                
                Dispatcher.BeginInvoke((Action)(() => AddCard(card)),new object[]{});
            }
        }
        
        // When an Motion Card changes type to or from a condense change
        private void MainWindow_TypeChanged(object sender, TypeChangedEventArgs e)
        {
            // Ignores senders that are not cards, because every branch below needs the card.
            Card mc = sender as Card;

            if (mc == null)
            {
                return;
            }

            if (e.To != SubType_t.Condenser && e.From != SubType_t.SauronTurret && e.To != SubType_t.SauronTurret && e.From != SubType_t.Condenser)
            {
                if (e.To == SubType_t.Condenser)
                {
                    LL2Control.CheckCondenserOnly();
                    if (!Core.CondenserOnly)
                    {
                        Dispatcher.BeginInvoke((Action) (() => RemoveDraggingCard(mc)));
                    }
                }
                else if (e.From == SubType_t.Condenser && e.To != SubType_t.SauronTurret)
                {
                    if (!Core.CondenserOnly)
                    {
                        Dispatcher.BeginInvoke((Action) (() => AddCard(mc)));
                    }
                }
                else if (e.From == SubType_t.MotionClassic || e.From == SubType_t.Motion2)
                {
                    LL2Control.CheckCondenserOnly();
                    bool sauron = false;
                    if (mc is Motion2Card m && m.SauronTurret != null)
                    {
                        sauron = true;
                    }

                    Card condenserCard = ((IMotionCard) mc).Condenser;
                    if (condenserCard != null && !sauron)
                    {
                        Dispatcher.BeginInvoke((Action) (() => AddCard(condenserCard)));
                    }
                }
                else if (e.To == SubType_t.MotionClassic || e.To == SubType_t.Motion2)
                {
                    LL2Control.CheckCondenserOnly();
                    ((IMotionCard) mc).FindCondensor();
                        
                    Card condenserCard = ((IMotionCard) mc).Condenser;
                    if (condenserCard != null)
                    {
                        ((IMotionCard) condenserCard).OnTypeChanged();
                        Dispatcher.BeginInvoke((Action) (() => RemoveDraggingCard(condenserCard)));
                    }
                }
                else if (e.To == SubType_t.SauronTurret)
                {
                    LL2Control.CheckSauronTurretOnly();
                    if (!Core.SauronTurretOnly)
                    {
                        Dispatcher.BeginInvoke((Action) (() => RemoveDraggingCard(mc)));
                    }
                }
                else if (e.From == SubType_t.SauronTurret && e.To != SubType_t.Condenser)
                {
                    if (!Core.SauronTurretOnly)
                    {
                        Dispatcher.BeginInvoke((Action) (() => AddCard(mc)));
                    }
                }
                else if (e.From == SubType_t.Sauron)
                {
                    LL2Control.CheckSauronTurretOnly();
                    Card condenserCard = ((IMotionCard) mc).Condenser;
                    if (condenserCard != null)
                    {
                        Dispatcher.BeginInvoke((Action) (() => AddCard(condenserCard)));
                    }
                }
                else if (e.To == SubType_t.Sauron)
                {
                    LL2Control.CheckSauronTurretOnly();
                    ((IMotionCard) mc).FindSauronTurret();
                    Card condenserCard = ((IMotionCard) mc).Condenser;
                    if (condenserCard != null)
                    {
                        ((IMotionCard) condenserCard).OnTypeChanged();
                        Dispatcher.BeginInvoke((Action) (() => RemoveDraggingCard(condenserCard)));
                    }
                }
            }

        }

        /// <summary>
        /// Swaps two positions in both ports and tabs. The indices are ordered so the lower tab is
        /// reinserted first, and the selection lands on the original ind2: for Swap(3,1), tab 1 and
        /// tab 3 change places and index 1 is selected.
        /// </summary>
        public void Swap(int ind1, int ind2)
        {
            Core.Log("SWAP: " + ind1 + " " + ind2);

            string tmpPortSwap = ports[ind1];
            ports[ind1] = ports[ind2];
            ports[ind2] = tmpPortSwap;

            int tmp = ind2;
            if (ind1 > ind2)
            {
                ind2 = ind1;
                ind1 = tmp;
                tmp = ind1;
            }

            TabItem t1 = tabs.Items[ind1] as TabItem;
            TabItem t2 = tabs.Items[ind2] as TabItem;

            tabs.Items.Remove(t1);
            tabs.Items.Remove(t2);

            tabs.Items.Insert(ind1, t2);
            tabs.Items.Insert(ind2, t1);

            tabs.SelectedIndex = tmp;
        }

        #region Tabs

        private void tabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so a ComboBox inside a card raises it too; those
            // changes are ignored so they don't rerun the tab logic.
            if (e.OriginalSource.GetType() != typeof(ComboBox))
            {
                foreach (TabItem t in tabs.Items)
                {
                    uc_CardContainer card = t.Content as uc_CardContainer;
                    if (card == null)
                    {
                        // The scan stops at the first tab without a card container, so tabs after
                        // it are neither selected nor unselected.
                        return;
                    }

                    if (t.IsSelected)
                    {
                        card.Selected();
                        // The menu shows the function object registered for this card's port,
                        // which may come from another window because the dictionary is static.
                        menu.DisplayFunctions(_menuFunc[card.Card.Port]);
                        lblPort.Content = card.Card.Port;
                        lblVersion.Content = string.Format(Application.Current.Resources["W_MW_StatusVer"].ToString(), card.Card.Version);
                        Core.Log(t.Header + " tab selected");
                    }
                    else
                    {
                        card.UnSelected();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Core.FirstClose may be raised off the UI thread, so hiding and closing are marshalled
        /// with Dispatcher.Invoke.
        /// </summary>
        private void CoreClosing()
        {
            Dispatcher.Invoke(new Action(() =>
            {
                Hide();
                Close();
            }));
        }

        private void CloseUseage()
        {
            m_StopWatch.Stop();
        }
        
        /// <summary>
        /// Set by DragClose so that a window emptied by dragging closes alone instead of shutting
        /// down the whole application.
        /// </summary>
        private bool selfClosing = false;

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            Core.FirstClose -= CoreClosing;

            Interlocked.Decrement(ref m_NumWin);
            // The last window to close unsubscribes from Core.Closing and stops the shared
            // stopwatch itself.
            if (m_NumWin <= 0)
            {
                Core.Closing -= CloseUseage;
                CloseUseage();
            }

            // A close started by the user rather than by DragClose shuts down LL2Control and Core,
            // which ends the application.
            if (!selfClosing)
            {
                LL2Control.Close();
                Core.Log("LinLab2 - Closing");
                Core.Close();
            }
        }

        public event Action<double,double> SizeDataChanged;
        public event Action<bool> MaximizedChanged;
        private void Window_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            // Size is reported only while the window is not maximized, so the maximized size never
            // overwrites the saved restore size; MaximizedChanged is raised on every resize.
            if (SizeDataChanged != null && WindowState != WindowState.Maximized)
            {
                SizeDataChanged(e.NewSize.Width, e.NewSize.Height);
            }

            if (MaximizedChanged != null)
            {
                MaximizedChanged(WindowState == WindowState.Maximized);
            }
        }

        public event Action<double, double> LocationDataChanged;

        private void Window_LocationChanged_1(object sender, EventArgs e)
        {
            if (LocationDataChanged != null)
            {
                // Passes the window's current Left and Top to listeners each time it moves.
                LocationDataChanged(Left, Top);
            }
        }

        public event Action AtFront;
        private void Window_Activated_1(object sender, EventArgs e)
        {
            if (AtFront != null)
            {
                // Raised on every activation, so listeners learn which window came to the front.
                AtFront();
            }
        }

        #region DraggingCard

        /// <summary>
        /// Raised with the selected card when a tab starts being dragged.
        /// </summary>
        public event Action<Card> StartDrag;

        // This is a lock for the two event handlers 
        private object _TabLock = new object();

        /// <summary>
        /// Index of the tab currently being dragged; it follows the card as Swap moves it.
        /// </summary>
        private int m_SourceTab;
        /// <summary>
        /// While an internal drag is running and the left button is held, entering another tab
        /// swaps the dragged tab into it. Dragging from tab 0 over tab 1 and then tab 2 gives
        /// Swap(0,1) and then Swap(1,2). Releasing the button ends the drag.
        /// </summary>
        private void TabItem_MouseEnter(object sender, MouseEventArgs e)
        {            
            lock (_TabLock)
            {
                if (LL2Control.Settings.WindowsControl.State == WindowControl.DragState.Internal)
                {
                    if (InputFunctions.LeftMouse())
                    {
                        int tabSelected = tabs.Items.IndexOf(sender as TabItem);
                        if (m_SourceTab != tabSelected)
                        {
                            Swap(m_SourceTab, tabSelected);
                            m_SourceTab = tabSelected;
                        }
                    }
                    else
                    {
                        LL2Control.Settings.WindowsControl.State = WindowControl.DragState.None;
                    }
                }
            }
        }

        private void TabItem_MouseLeave(object sender, MouseEventArgs e)
        {
            lock (_TabLock)
            {
                // A drag starts only when the pointer leaves a tab with the left button held and
                // no drag is running; the selected tab's card is the one that gets dragged.
                if (InputFunctions.LeftMouse() && LL2Control.Settings.WindowsControl.State == WindowControl.DragState.None)
                {
                    uc_CardContainer cardContainer = tabs.SelectedContent as uc_CardContainer;
                    if (cardContainer == null)
                    {
                        return;
                    }

                    // Sets an application-wide override cursor, which stays until it is changed
                    // again.
                    ChangeCursor(Cursors.Hand);

                    StartDrag?.Invoke(cardContainer.Card);
                    Core.Log("DRAG -> StartDrag");
                    m_SourceTab = tabs.Items.IndexOf(sender as TabItem);
                    LL2Control.Settings.WindowsControl.State =
                        WindowControl.DragState.Internal;
                }
            }
        }

        /// <summary>
        /// Queued at Background priority; the added card's tab is selected by taking the last
        /// index, since AddCard appends.
        /// </summary>
        public void AddDraggingCard(Card drag)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                AddCard(drag);
                tabs.SelectedIndex = tabs.Items.Count-1;
            }));
        }

        /// <summary>
        /// Detaches the type-change handlers, then removes the first tab whose card has the same
        /// port, together with that port. A window left with no tabs closes itself through
        /// DragClose.
        /// </summary>
        public void RemoveDraggingCard(Card drag)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                if (drag is IMotionCard)
                {
                    ((IMotionCard) drag).TypeChanged -= MainWindow_TypeChanged;
                    ((IMotionCard) drag).CondenserTypeChanged -= MainWindow_CondenserTypeChanged;
                    ((IMotionCard) drag).SauronTurretTypeChanged -= MainWindow_SauronTurretTypeChanged;
                }

                TabItem tbm = null;
                
                foreach (object obj in tabs.Items)
                {
                    TabItem ti = obj as TabItem;
                    if (ti != null)
                    {
                        uc_CardContainer c = ti.Content as uc_CardContainer;
                        if (c != null)
                        {
                            if (drag.Port.Equals(c.Card.Port))
                            {
                                tbm = ti;
                                break;
                            }
                        }
                }
            }

                if (tbm != null)
            {
                    tabs.Items.Remove(tbm);
                    ports.Remove(drag.Port);
                }

                
                if (tabs.Items.Count == 0)
                {
                    DragClose();
                }
            }));
        }

        /// <summary>
        /// Marks the close as self-initiated before closing, so Window_Closing skips the
        /// application shutdown; any exception from Close is discarded.
        /// </summary>
        public void DragClose()
        {
            Core.Log("DRAG CLOSE");
            selfClosing = true;
            try
            {
                Dispatcher.Invoke(new Action(Close));
            }
            catch { }
        }

        #endregion

        #region Custom Curors

        public void ChangeCursor(Cursor c)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                Mouse.OverrideCursor = c;
            }));
        }
        #endregion
        
        private void Window_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the first window to load starts the shared stopwatch; later windows find it
            // already running.
            if (!m_StopWatch.IsRunning)
            {
                m_StopWatch.Start();
            }
            // Runs here because the system menu needs the native handle, which exists only once
            // the window has loaded.
            DevMenuLoaded();
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            Key k = e.Key;

            // Releasing a modifier key in this list returns early, so only other keys reach the
            // help lookup below.
            if (k == Key.LeftCtrl ||
                k == Key.LeftShift ||
                k == Key.LeftAlt ||
                k == Key.RightCtrl ||
                k == Key.RightShift ||
                k == Key.RightCtrl)
            {
                return;
            }

            // Help is shown only when the selected tab holds a card container.
            if (!(tabs.SelectedItem is TabItem item))
            {
                return;
            }

            if (!(item.Content is uc_CardContainer))
            {
                return;
            }
            

            // F1 opens the help topic that matches the selected card's class.
            if (k == Key.F1)
            {
                Card card = (tabs.SelectedContent as uc_CardContainer).Card;
                if (card is MotionCard)
                {
                    HelpProvider.ShowHelpTopic(nameof(HelpTopics.MotionDevices));
                }

                if (card is Motion2Card)
                {
                    HelpProvider.ShowHelpTopic(nameof(HelpTopics.InstallingLinLab2));
                    return;
                }

                if (card is HeaterCard)
                {
                    HelpProvider.ShowHelpTopic(nameof(HelpTopics.HeaterDevices));
                    return;
                }

                if (card is PerfusionCard)
                {
                    HelpProvider.ShowHelpTopic(nameof(HelpTopics.PerfusionDevices));
                    return;
                }

                if (card is StAmp2Card)
                {
                    HelpProvider.ShowHelpTopic(nameof(HelpTopics.InstallingLinLab2));
                    return;
                }

                if (card is Heater2Card)
                {
                    HelpProvider.ShowHelpTopic(nameof(HelpTopics.InstallingLinLab2));
                }

                return;
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Some keystrokes may select focus that we don't want also space/enter
            // will play havoc on things and probably don't need these in the app
            if (e.Key == Key.Space || e.Key == Key.Return || e.Key == Key.Enter)
            {
                e.Handled = true;
            }
        }
    }
}
