using Obvavia.LLII_Core.Util;
using System;

namespace Obvavia.LLII_Core {
	public interface IConnection
	{
		string Port {
			get;
		}
		/// <summary>
		/// Sets the number of bits per seconds to be sent
		/// </summary>
		bool Baud(int baud);
        /// <summary>
        /// Sends a line.
        /// </summary>
        void SendLine(string line);

        /// <summary>
        /// args is params, so callers may pass any number of values after the command, including
        /// none.
        /// </summary>
        void SendValuesUS(string command, params double[] args);

		/// <summary>
		/// Sends a line to the motion card
		/// </summary>
		/// <returns>A string representation of the card response</returns>
		string SendLineGetLineVolitile(string line);

        /// <summary>
        /// Sends a line to the motion card
        /// </summary>
        /// <returns>A string representation of the card response</returns>
        string SendLineGetLine(string line);
		/// <summary>
		/// Sends a line to the microstage and interprets the response as a Position
		/// </summary>
		Position SendLineGetPosition(string line);
		/// <summary>
		/// Sends a line to the microstage and interprets the response as a double
		/// </summary>
		double SendLineGetDouble(string line);
		/// <summary>
		/// Sends a line to the microstage and interprets the response as a signed int
		/// </summary>
		Int32 SendLineGetInt32(string line);
        /// <summary>
		/// Sends a line to the microstage and interprets the response as an unsigned int
		/// </summary>
		UInt32 SendLineGetUInt32(string line);
        bool SendLineGetBoolean(string line);
        bool SendLineGetAck(string line);
        string SendLineGetLineNoPrint(string line);
		string ReadLine();
        /// <summary>
        /// T must implement IConvertible, such as int, double, bool or string.
        /// </summary>
        T SendLineGet<T>(string line) where T : IConvertible;
        /// <summary>
        /// The reconnecting flag can be set from outside through SetReconnecting, separately from
        /// calling Reconnect.
        /// </summary>
        bool Reconnecting();
		void SetReconnecting(bool value);
		bool Reconnect();
		void Close();
		void ClearBuffers();
		event Action<string , bool> Print;
		event Action TimeoutClear;
	}
}
