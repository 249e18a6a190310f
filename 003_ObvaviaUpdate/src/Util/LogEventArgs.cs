/*
 * Event data carrying a single text line for log event handlers.
 */
using System;

namespace Obvavia.Update.Util
{
    public class LogEventArgs : EventArgs
    {
        public String Line { get; set; }
        public LogEventArgs(String line)
        {
            this.Line = line;
        }
    }
}
