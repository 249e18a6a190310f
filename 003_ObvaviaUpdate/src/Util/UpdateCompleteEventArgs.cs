/*
 * Event data set once by its constructor with the port, whether a power cycle was performed, and
 * the UpdateError for that port.
 */
using System;

namespace Obvavia.Update.Util
{
    public class UpdateCompleteEventArgs : EventArgs
    {
        public String Port { get; set; }
        public Boolean PowerCyclePerformed { get; set; }
        public UpdateError Error { get; set; }
        
        public UpdateCompleteEventArgs(String port, Boolean powerCycled, UpdateError error)
        {
            this.Port = port;
            this.PowerCyclePerformed = powerCycled;
            this.Error = error;
        }
    }
}
