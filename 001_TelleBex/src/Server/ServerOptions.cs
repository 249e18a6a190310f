using System.Net;

namespace Obvavia.LLII_Server
{
    /// <summary>
    /// Where a <see cref="CommandServer"/> listens.
    /// </summary>
    public class ServerOptions
    {
        /// <summary>
        /// Address to listen on, by default the loopback of this machine.
        /// </summary>
        public IPAddress Address { get; set; } = IPAddress.Loopback;

        /// <summary>
        /// TCP port to listen on.
        /// </summary>
        public int Port { get; set; } = 1511;
    }
}
