/*
 * Event data for one connection line and whether it is marked volatile.
 */
using System;

namespace Obvavia.LLII_Core.Util
{
	public class ConnectionLineEventArgs : EventArgs
	{
		public string Line { get; set; }

		public bool Volatile { get; set; }

		public ConnectionLineEventArgs (string line, bool vTile)
		{
			Line = line;
			Volatile = vTile;
		}
	}
}
