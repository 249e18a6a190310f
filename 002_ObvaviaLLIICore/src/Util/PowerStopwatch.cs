using System.Diagnostics;

namespace Obvavia.LLII_Core.Util
{
    /// <summary>
    /// Times how long a window of the program is in use.
    /// </summary>
    public class PowerStopwatch : Stopwatch
    {
    }
}
