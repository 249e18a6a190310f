/*
 * Event data for progress reports, holding three unsigned counts: the latest step in Difference,
 * the running amount in Compleate and the full amount in Total.
 */
using System;

namespace Obvavia.Update.Util
{
    public class ProgressChangedEventArgs : EventArgs
    {
        public UInt32 Total { get; set; }
        public UInt32 Compleate { get; set; }
        public UInt32 Difference { get; set; }
        public ProgressChangedEventArgs(UInt32 difference, UInt32 compleate, UInt32 total)
        {
            this.Difference = difference;
            this.Compleate = compleate;
            this.Total = total;
        }
    }
}
