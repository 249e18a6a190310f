/*
 * Writes and reads lines straight on the serial port's base stream as ASCII, ended by the port's
 * NewLine; DirectConnection uses these for its device exchanges.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace Obvavia.LLII_Core
{
	public static class SerialPortExtensionMethods
	{
		public static void BaseWriteLine (this SerialPort port, string line)
		{
			port.BaseStream.Write (Encoding.ASCII.GetBytes (line + port.NewLine), 0, line.Length + port.NewLine.Length);
		}

		public static string BaseReadLine (this SerialPort port)
		{
			StringBuilder sb = new StringBuilder ( );
			Boolean read = true;
			while (read)
			{
				string c = Convert.ToChar ((byte)port.BaseStream.ReadByte ( )).ToString ( );
				if ((sb.ToString ( ) + c).EndsWith (port.NewLine, StringComparison.Ordinal))
				{
					// Drops any terminator characters already buffered; with NewLine "\r", the
					// bytes 'O', 'K', '\r' return "OK".
					sb.Length -= port.NewLine.Length - c.Length;
					read = false;
				}
				else
				{
					sb.Append (c);
				}
			}
			return sb.ToString ( );
		}
	}
}
