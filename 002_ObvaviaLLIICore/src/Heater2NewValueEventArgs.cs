using System;

namespace Obvavia.LLII_Core
{
	/// <summary>
	/// Raised by a <see cref="Heater2Card"/> each time it has read the card.
	/// </summary>
	public class Heater2NewValueEventArgs : EventArgs
	{
		/// <summary>
		/// The reading.
		/// </summary>
		public Heater2Point Data { get; private set; }

		public Heater2NewValueEventArgs (Heater2Point data)
		{
			Data = data;
		}
	}
}
