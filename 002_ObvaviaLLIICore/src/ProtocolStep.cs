using System;
using System.Linq;

namespace Obvavia.LLII_Core
{
    /// <summary>
    /// One step of a perfusion protocol: the valves open and how long they stay so.
    /// </summary>
    public class ProtocolStep
    {
        /// <summary>
        /// The valves open: bits 0-7 the eight valves, bits 8-9 the two-way valves.
        /// </summary>
        public ushort ValveState { get; set; }

        /// <summary>
        /// How long the step lasts.
        /// </summary>
        public TimeSpan Time { get; set; }

        public override string ToString()
        {
            return "Valves " + String.Join(",", Enumerable.Range(0, 10).Where(b => (ValveState & (1 << b)) != 0).Select(b => b < 8 ? (b + 1).ToString() : "TW" + (b - 7))) + " for " + Time.ToString();
        }
    }
}
