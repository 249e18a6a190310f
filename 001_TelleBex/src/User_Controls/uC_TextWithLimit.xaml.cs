/*
 * Shows a growing log in a RichTextBox while capping how much text is kept. Lines go into
 * Paragraph blocks of up to BlockSize lines each. When a new block starts, the oldest blocks are
 * dropped until at most MaxBlocks remain, unless the no-max menu option is on or MaxBlocks is zero
 * or less. The context menu toggles auto-scroll and the cap, and can clear everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_TWIthLimit.xaml
    /// </summary>
    public partial class uC_TextWithLimit : UserControl
    {
        private FlowDocument _flowDoc = new FlowDocument();
        private int _maxNumBlocks = 2;
        private ushort _blockSize = 250;
        private bool _AutoScroll = true;
        private bool _noMax = false;
        private Paragraph _current = new Paragraph();
        /// <summary>
        /// Count of lines already in _current; reset to 1 whenever a new paragraph starts.
        /// </summary>
        private int _currentBlock = 0;
        /// <summary>
        /// Guards only the queuing in AddLine and the document swap in mnuClear; the block
        /// bookkeeping itself runs later on the UI thread.
        /// </summary>
        private object _printLock = new object();
        
        public uC_TextWithLimit()
        {
            InitializeComponent();
            _flowDoc.Blocks.Add(_current);
            rtb.Document = _flowDoc;
            
        }

        public int MaxBlocks
        {
            get { return _maxNumBlocks; }
            set { _maxNumBlocks = value; }
        }

        public ushort BlockSize
        {
            get { return _blockSize; }
            set { _blockSize = value; }
        }

        public bool AutoScroll
        {
            get { return _AutoScroll; }
            set { _AutoScroll = value; }
        }

        public void AddLine(string line, bool? scrol = null)
        {
            // A value passed here stays in effect for later calls that omit it.
            if (scrol != null)
                AutoScroll = (bool)scrol;
            lock (_printLock)
            {
                // The work is posted to the Dispatcher, so AddLine may be called from any thread.
                this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                       

                        _currentBlock++;

                        if (_currentBlock > _blockSize)
                        {
                            _current = new Paragraph();
                            _flowDoc.Blocks.Add(_current);
                            _currentBlock = 1;
                            if (_maxNumBlocks > 0)
                            {
                                if (!_noMax)
                                {
                                    while (_flowDoc.Blocks.Count() > _maxNumBlocks)
                                    {
                                        _flowDoc.Blocks.Remove(_flowDoc.Blocks.First());
                                    }
                                }
                            }
                        }
                        // The last line of a full paragraph gets no newline, because the paragraph
                        // break already ends it.
                        if (_currentBlock != _blockSize)
                            line += "\n";

                        _current.Inlines.Add(new Run(line));
                        if (AutoScroll)
                            rtb.ScrollToEnd();

                }));
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            mnuNoMax.IsChecked = _noMax;
        }

        private void mnuAuto_Click(object sender, RoutedEventArgs e)
        {
            AutoScroll = !AutoScroll;
            mnuAuto.IsChecked = AutoScroll;
        }

        private void mnuNoMax_Click(object sender, RoutedEventArgs e)
        {
            // Turning the cap back on trims only at the next paragraph rollover.
            _noMax = !_noMax;
            mnuNoMax.IsChecked = _noMax;
        }

        private void mnuClear_Click(object sender, RoutedEventArgs e)
        {
            lock (_printLock)
            {
               
                // A fresh document replaces the old one rather than having its blocks cleared, and
                // the line count restarts.
                _flowDoc = new FlowDocument();
                _currentBlock = 0;
                _current = new Paragraph();
                _flowDoc.Blocks.Add(_current);
                rtb.Document = _flowDoc;
            }
        }
    }
}
