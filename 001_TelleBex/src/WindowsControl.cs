/*
 * Keeps the ordered list of card display windows, which is saved through XmlSerializer, and moves
 * cards between them by drag and drop. Index 0 is the front window, and ToFront moves a window
 * there. StartWindows reopens saved windows, drops those that fail to start, and puts unassigned
 * cards in a new front window. A drag starts when a WindowInfo raises StartDrag. A 50 ms timer
 * then polls the mouse, updating the cursor and DragState while the left button is held. On
 * release it moves the card within its window, into another window, or into a new window at the
 * release point. Static NextX and NextY give cascading positions for new windows.
 */
namespace TelleBex {
    using Obvavia.LLII_Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Timers;
    using System.Xml.Serialization;
    using System.Windows;
    using System.Windows.Input;

    [Serializable()]
    public class WindowsControl
    {
        #region Fields and Constants
        /// <summary>
        /// UpdateCursor sets Internal over the source window, External_W over another window, and
        /// External_N over no window.
        /// </summary>
        public enum DragState { None, Internal, External_N, External_W }

        /// <summary>
        /// The System.Timers timer raises Elapsed on a thread-pool thread, so ToFront, Mouse_Tick
        /// and CheckRemoveSourceWindow lock on this object around list changes and scans.
        /// </summary>
        private object winlock = new object();

        private List<WindowInfo> m_Windows;
        /// <summary>
        /// The window whose card is being dragged. It is null when no drag is active, and several
        /// methods return early on null.
        /// </summary>
        private WindowInfo m_Source;
        private DragState m_State;
        private Timer MouseWatch = new Timer();

        /// <summary>
        /// Static, so the cascade position is shared across all instances.
        /// </summary>
        private static double NextX;
        private static double NextY;
        private const int OFFSET = 30;
        /// <summary>
        /// StartPosition subtracts 325 and 250, half of these sizes, to center a window of default
        /// size.
        /// </summary>
        private const int DEFAULT_WIDTH = 650;
        private const int DEFAULT_HEIGHT = 500;
        #endregion

        #region Constructor and Properties
        public WindowsControl()
        {
            MouseWatch.Elapsed += Mouse_Tick;
            // The timer is only configured here; it starts in StartDragging and stops on release.
            MouseWatch.Interval = 50;
            m_Windows = new List<WindowInfo>();
        }

        [XmlArrayItem(typeof(WindowInfo), ElementName = "Window")]
        [XmlArray("WindowsControl")]
        public List<WindowInfo> Windows { 
            get { return m_Windows; }
            // Handlers are removed from the old list before the new one is wired, so replacing the
            // list does not leave the old windows calling in.
            set { 
                if (m_Windows != null)
                {
                    foreach (WindowInfo win in m_Windows)
                    {
                        win.AtFront -= ToFront;
                        win.StartDrag -= StartDragging;
                    }
                }
                m_Windows = value;
                foreach (WindowInfo win in m_Windows)
                {
                    win.AtFront += ToFront;
                    win.StartDrag += StartDragging;
                }
          } }

        /// <summary>
        /// Adds ToFront and StartDragging handlers to every window in the current list without
        /// removing any first.
        /// </summary>
        public void SubscribeWindowInfo()
        {
            foreach (var win in m_Windows)
            {
                win.AtFront += ToFront;
                win.StartDrag += StartDragging;
            }
        }

        public void StartWindows()
        {
            // Resets the cascade to the screen center before saved positions are registered
            // against it.
            StartPosition();
            // With no saved list, a single window for all display cards is created and the method
            // returns without opening it.
            if (m_Windows == null)
            {
                m_Windows = new List<WindowInfo>();
                WindowInfo temp = new WindowInfo(Core.CardsForDisplay);
                temp.AtFront += ToFront;
                temp.StartDrag += StartDragging;
                m_Windows.Add(temp);
                return;
            }else if (m_Windows.Count == 1)
            {
                WindowInfo temp = new WindowInfo(Core.CardsForDisplay);
                temp.Width = m_Windows.First().Width;
                temp.Height = m_Windows.First().Height;
                temp.X = m_Windows.First().X;
                temp.Y = m_Windows.First().Y;
                m_Windows.Clear();
                m_Windows.Add(temp);
                foreach (var card in Core.Cards)
                {
                    card.IsUsed = true;
                }
            }
            List<WindowInfo> InvalidWindows = new List<WindowInfo>();
            foreach (WindowInfo w in m_Windows)
            {
                // Every saved position is registered, including windows with no ports, so new
                // windows avoid those spots.
                RegisterExistingPosition(new Point(w.X, w.Y));
                // A window with no ports stays in the list but is neither wired nor opened.
                if (w.Ports.Count() == 0)
                {
                    continue;
                }
                w.AtFront += ToFront;
                w.StartDrag += StartDragging;
                w.OpenWindow();
                // Windows that did not start are collected and removed after the loop, since the
                // list cannot change while foreach walks it.
                if (!w.Started)
                {
                    InvalidWindows.Add(w);
                }
            }
            foreach (var invalidWindow in InvalidWindows)
            {
                m_Windows.Remove(invalidWindow);
            }
            List<Card> leftOvers = new List<Card>();
            foreach (var card in Core.Cards)
            {
                // Unused cards go to a leftover window. Type 112 is included only when
                // CondenserOnly is set, and type 121 only when SauronTurretOnly is set.
                if ((card.IsUsed) || 
                    ((card.Type == 112) && !Core.CondenserOnly) ||
                    ((card.Type == 121) && !Core.SauronTurretOnly))
                {
                    continue;
                }
                leftOvers.Add(card);
            }
            if (leftOvers.Count > 0)
            {
                WindowInfo temp = new WindowInfo(leftOvers);
                temp.AtFront += ToFront;
                temp.StartDrag += StartDragging;
                // The leftover window goes in at the front, and it is not opened here.
                m_Windows.Insert(0, temp);
            }
        }

        /// <summary>
        /// On a 1920x1080 primary screen this gives NextX = 960 - 325 = 635 and NextY = 540 - 250 =
        /// 290.
        /// </summary>
        public static void StartPosition()
        {
            NextX = (SystemParameters.PrimaryScreenWidth / 2) - 325;
            NextY = (SystemParameters.PrimaryScreenHeight / 2) - 250;
        }

        public static void RegisterExistingPosition(Point p)
        {
            // An exact match on either coordinate shifts the cascade. For example, a window at
            // (635, 100) with next (635, 290) moves next to (665, 320). Each call shifts at most
            // once.
            if (p.X == NextX || p.Y == NextY)
            {
                NextX += OFFSET;
                NextY += OFFSET;
            }
        }

        /// <summary>
        /// Returns the current position, then advances it, so successive calls give (635, 290),
        /// then (665, 320).
        /// </summary>
        public static Point GetNextPosition()
        {
            Point temp = new Point(NextX, NextY);
            NextX += OFFSET;
            NextY += OFFSET;
            return temp;
        }

        /// <summary>
        /// The drag state is left out of XML serialization.
        /// </summary>
        [XmlIgnore()]
        public DragState State { get { return m_State; } set { m_State = value; } }
        #endregion

        #region Functions

        #region Window Control

        public void ToFront(WindowInfo win)
        {
            lock (winlock)
            {
                // If the window was not in the list, Remove does nothing and Insert still adds it
                // at the front.
                m_Windows.Remove(win);
                m_Windows.Insert(0, win);
            }
        }

        public void StartDragging(WindowInfo source)
        {
            m_Source = source;
            // Polling begins here. Mouse_Tick ends the drag once the left button is released.
            MouseWatch.Start();
            Core.Log("DRAG -> START");
        }
        #endregion

        #region DragStuff
        public void ChangeCursor(Cursor c)
        {
            // Without a drag source there is no window whose cursor can change, so this is a
            // no-op.
            if (m_Source == null)
            {
                return;
            }
            m_Source.ChangeCursor(c);
        }

        public void UpdateCursor()
        {
            if (m_Source == null)
            {
                m_State = DragState.None;
                Core.Log("DRAG -> State None");
                return;
            }
            Point p = TelleBex.UI_Classes.InputFunctions.GetMouse();
            // Windows are tested in list order, so the front-most window under the mouse decides
            // the state.
            foreach (var w in m_Windows)
            {
                if (w.HitTest(p))
                {
                    if (w != m_Source)
                    {
                        ChangeCursor(Cursors.UpArrow);
                        m_State = DragState.External_W;
                        Core.Log("DRAG -> State EW");
                        return;
                    }
                    ChangeCursor(Cursors.Hand);
                    m_State = DragState.Internal;
                    Core.Log("DRAG -> State Internal");
                    return;
                }
            }
            ChangeCursor(Cursors.Cross);
            m_State = DragState.External_N;
            Core.Log("DRAG -> State EN");
        }

        #endregion
        #region Event Handling

        private void Mouse_Tick(object sender, EventArgs e)
        {
            // After the core has closed, the tick does nothing and is not rescheduled.
            if (Core.HasClosed) { return; }
            if (!TelleBex.UI_Classes.InputFunctions.LeftMouse()) {
                Core.Log("Drag End");
                MouseWatch.Stop();
                Point p = TelleBex.UI_Classes.InputFunctions.GetMouse();
                lock (winlock)
                {
                    foreach (WindowInfo w in m_Windows)
                    {
                        if (w.HitTest(p))
                        {
                            if (w != m_Source)
                            {
                                // CheckRemoveSourceWindow locks winlock again on this thread. C#
                                // lock is reentrant, so this nested lock does not deadlock.
                                ExternalWindowDrag(w);
                            }
                            else
                            {
                                InternalWindowDrag(w);
                            }
                            // ChangeCursor(null) must run before m_Source is cleared, because
                            // ChangeCursor returns early when the source is null.
                            ChangeCursor(null);
                            m_Source = null;
                            m_State = DragState.None;
                            return;
                        }
                    }
                }
                // A release over no window falls through to here, outside the lock, and opens a
                // new window at the release point.
                ExternalNoWindowDrag(p);
                ChangeCursor(null);

                m_Source = null;
                m_State = DragState.None;
                return;
            }

            else {
                lock (winlock)
                {
                    UpdateCursor();
                }
                // Restarts polling for as long as the button stays held.
                MouseWatch.Start();
            }
        }

        private void CheckRemoveSourceWindow()
        {
            lock (winlock)
            {
                // Runs after a card leaves the source. The source is unhooked and dropped from the
                // list when it no longer has a Window.
                if (m_Source.Window == null)
                {
                    Core.Log("Clear Source");
                    m_Source.AtFront -= ToFront;
                    m_Source.StartDrag -= StartDragging;
                    m_Windows.Remove(m_Source);
                }
            }
        }

        private void InternalWindowDrag(WindowInfo win)
        {
            // A drop on the source window only refreshes its ports.
            win.RefreshPorts();
        }

        private void ExternalWindowDrag(WindowInfo win)
        {
            // The dragged card is added to the target first, then the source is checked for
            // removal.
            win.AddDragCardToWindow(m_Source);
            CheckRemoveSourceWindow();
        }

        private void ExternalNoWindowDrag(Point p)
        {
            WindowInfo newWindow = new WindowInfo();
            newWindow.AtFront += ToFront;
            newWindow.StartDrag += StartDragging;
            newWindow.X = p.X;
            newWindow.Y = p.Y;
            newWindow.Width = m_Source.Width;
            newWindow.Height = m_Source.Height;
            // RemoveDragCard can return null. That case is logged, and the one-element array is
            // still passed to the new window.
            Card[] temp = new Card[1] { m_Source.RemoveDragCard() };
            if (temp[0] != null)
            {
                Core.Log("ExternalNoWindowDrag(Point p) : " + temp[0].Port);
            }
            else
            {
                Core.Log("ExternalNoWindowDrag(Point p): CARD NULL");
            }
            newWindow.OpenNewDragWindow(temp);
            // The new window goes at the front of the list, matching where it appears on screen.
            m_Windows.Insert(0, newWindow);
            CheckRemoveSourceWindow();
        }
        #endregion

        #endregion
        #region String Chunk
        /// <summary>
        /// Writes a tab-indented, XML-like list of each window's ToString. This text is separate
        /// from the XmlSerializer output.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("\r\n\t\t<WindowControl>\r\n");
            foreach (var w in m_Windows)
            {
                builder.AppendFormat("\t\t\t{0}\r\n", w.ToString());
            }
            builder.AppendFormat("\t\t</WindowControl>");
            return builder.ToString();
        }
        #endregion
    }
}
