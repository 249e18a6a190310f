/*
 * Event data naming a port that needs a power cycle, optionally with the UpdateError behind it;
 * the parameterless constructor leaves both properties null.
 */
using System;

namespace Obvavia.Update.Util
{
    public class PowerCycleNeededEventArgs : EventArgs
    {
        public String Port { get; set; }
        public UpdateError Error { get; set; }

        public PowerCycleNeededEventArgs()
        { 
        }

        public PowerCycleNeededEventArgs(String port)
        {
            this.Port = port;
            this.Error = null;
        }

        public PowerCycleNeededEventArgs(String port, UpdateError error)
        {
            this.Port = port;
            this.Error = error; 
        }
    }
}
