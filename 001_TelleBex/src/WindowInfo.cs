namespace TelleBex {
    using Obvavia.LLII_Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Xml.Serialization;

    /// <summary>
    /// One main window: where it is, how big, and the ports of its cards, saved with the settings
    /// (<see cref="WindowsControl.Windows"/>); and, while it is open, the <see cref="MainWindow"/> itself, whose
    /// events keep the saved values current and tell <see cref="WindowsControl"/> when a card is dragged.
    /// </summary>
    [Serializable()]
    public class WindowInfo
    {
        #region Fields and Constants
        private const int DEFAULT_WIDTH = 650;
        private const int DEFAULT_HEIGHT = 500;

        private double m_X;
        private double m_Y;
        private double m_Width;
        private double m_Height;
        private List<string> m_Ports = new List<string>();
        // The open MainWindow. Held as object so that the saved settings load where WPF is not (the tests run
        // under Mono): a field of a window type would make the runtime load WPF with this class.
        private object m_Window;
        private Card m_DragCard;
        #endregion

        #region Constructor and Properties
        public WindowInfo()
        {
        }

        /// <summary>
        /// Opens a new main window holding <paramref name="cards"/> at the next free place.
        /// </summary>
        public WindowInfo(List<Card> cards)
        {
            Point p = WindowsControl.GetNextPosition();
            X = p.X;
            Y = p.Y;
            Width = DEFAULT_WIDTH;
            Height = DEFAULT_HEIGHT;
            foreach (Card card in cards)
            {
                card.IsUsed = true;
            }
            Open(cards.ToArray());
        }

        public event Action<WindowInfo> AtFront;
        public event Action<WindowInfo> StartDrag;

        // Set while the window is open, they move it (WindowsControl.StartWindows places a window after opening it).
        public double X { get { return m_X; } set { m_X = value; if (Started) { Place(); } } }
        public double Y { get { return m_Y; } set { m_Y = value; if (Started) { Place(); } } }
        public double Width { get { return m_Width; } set { m_Width = value; if (Started) { Place(); } } }
        public double Height { get { return m_Height; } set { m_Height = value; if (Started) { Place(); } } }
        public bool Maximized { get; set; }

        [XmlArrayItem("Port")]
        public List<string> Ports { get { return m_Ports; } set { m_Ports = value; } }

        /// <summary>
        /// True once the window is open.
        /// </summary>
        [XmlIgnore()]
        public bool Started { get { return m_Window != null; } }

        /// <summary>
        /// The open window; null before it opens and after it has closed.
        /// </summary>
        [XmlIgnore()]
        public MainWindow Window { get { return (MainWindow)m_Window; } }
        #endregion

        #region Functions
        /// <summary>
        /// Opens the saved window with those of its cards that were found (none: it does not open).
        /// </summary>
        public void OpenWindow()
        {
            if (m_Window != null)
            {
                return;
            }
            Card[] cards = Core.FindCardsFromPorts(m_Ports);
            if (cards != null)
            {
                Open(cards);
            }
        }

        /// <summary>
        /// Opens the window for a card dragged out of another window.
        /// </summary>
        public void OpenNewDragWindow(Card[] cards)
        {
            cards = cards.Where(c => c != null).ToArray();
            if (cards.Length > 0)
            {
                Open(cards);
            }
        }

        // The window is built on the program's UI thread: the drag ends on a timer's thread (WindowsControl).
        private void Open(Card[] cards)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MainWindow win = new MainWindow(cards, X, Y, Width, Height, Maximized);
                win.SizeDataChanged += (w, h) => { m_Width = w; m_Height = h; };
                win.MaximizedChanged += max => Maximized = max;
                win.LocationDataChanged += (x, y) => { m_X = x; m_Y = y; };
                win.AtFront += () => AtFront?.Invoke(this);
                win.StartDrag += card =>
                {
                    m_DragCard = card;
                    StartDrag?.Invoke(this);
                };
                win.Closed += (s, e) => m_Window = null;
                m_Window = win;
                m_Ports = new List<string>(win.Ports());
                win.Show();
            }));
        }

        private void Place()
        {
            MainWindow win = Window;
            win.Dispatcher.Invoke(new Action(() =>
            {
                win.Left = m_X;
                win.Top = m_Y;
                win.Width = m_Width;
                win.Height = m_Height;
            }));
        }

        public bool HitTest(Point p)
        {
            return Started && new Rect(X, Y, Width, Height).Contains(p);
        }

        public void ChangeCursor(Cursor c)
        {
            Window?.ChangeCursor(c);
        }

        /// <summary>
        /// Takes the order of the tabs after they were moved inside the window.
        /// </summary>
        public void RefreshPorts()
        {
            if (Started)
            {
                m_Ports = new List<string>(Window.Ports());
            }
        }

        /// <summary>
        /// Moves the card being dragged out of <paramref name="source"/> into this window.
        /// </summary>
        public void AddDragCardToWindow(WindowInfo source)
        {
            Card card = source.RemoveDragCard();
            if (card == null || !Started)
            {
                return;
            }
            Window.AddDraggingCard(card);
            m_Ports.Add(card.Port);
        }

        /// <summary>
        /// Takes the card being dragged out of this window.
        /// </summary>
        public Card RemoveDragCard()
        {
            Card card = m_DragCard;
            m_DragCard = null;
            if (card != null)
            {
                m_Ports.Remove(card.Port);
                Window?.RemoveDraggingCard(card);
                if (m_Ports.Count == 0)
                {
                    // The window closes itself with its last tab.
                    m_Window = null;
                }
            }
            return card;
        }
        #endregion

        #region String Chunk
        public override string ToString()
        {
            return string.Format("<Window X=\"{0}\" Y=\"{1}\" Width=\"{2}\" Height=\"{3}\" Maximized=\"{4}\">{5}</Window>",
                                 X, Y, Width, Height, Maximized, string.Join(",", m_Ports));
        }
        #endregion
    }
}
