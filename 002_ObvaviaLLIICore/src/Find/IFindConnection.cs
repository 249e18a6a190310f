using System.Collections.Generic;
using System.Text;

namespace Obvavia.LLII_Core.Find
{
    /// <summary>
    /// Probes a port for a card: open it, try bauds, send commands and compare replies, then return
    /// or close the connection.
    /// </summary>
    public interface IFindConnection
    {
        /// <summary>
        /// Open the port for the connection
        /// </summary>
        /// <returns>true if connected</returns>
        bool Open();

        /// <summary>
        /// Open the port for the connection to a laternate baud
        /// </summary>
        /// <returns>true if connected</returns>
        bool ChangeBaud(int baud);

        /// <summary>
        /// The suspected baud of the connection.
        /// </summary>
        int Baud();

        /// <summary>
        /// Returns true if the currently investigated port is of the ignore type.
        /// </summary>
        bool IsInIgnoreList(List<string> ports);

        /// <summary>
        /// Determins of a provided response was recieved to a command
        /// </summary>
        /// <param name="send">Command to send</param>
        /// <param name="possibleResponses">What to look for</param>
        bool SendResponseEquals(string send, List<string> possibleResponses);
        /// <summary>
        /// The bool reports whether a value was obtained; the value itself comes back through the
        /// ref argument.
        /// </summary>
        bool SendGetNumber(string send, ref double result);
        bool SendGetString(string send, ref string result);
        /// <summary>
        /// Send a single line.
        /// </summary>
        bool Send(string send);

        /// <summary>
        /// Last thing sent
        /// </summary>
        string LastSent();
        /// <summary>
        /// Last thing recieved
        /// </summary>
        string LastResponce();

        /// <summary>
        /// Log all responces from the port
        /// </summary>
        string Log();

        /// <summary>
        /// StringBuilder is a reference type, so an implementation that appends to it writes into
        /// the caller's own builder.
        /// </summary>
        void SetLog(StringBuilder logger);

        /// <summary>
        /// Return the connection for the card
        /// </summary>
        IConnection Connection();

        /// <summary>
        /// Return the connection after closing it
        /// </summary>
        IConnection ConnectionClose();


        /// <summary>
        /// Name of the connection com port
        /// </summary>
        string Port();

        /// <summary>
        /// Close the port if it is open
        /// </summary>
        void Close();
    }
}
