using System;

namespace Obvavia.LLII_Core
{
	/// <summary>
	/// Raised when a <see cref="HeaterCard"/> is enabled or disabled.
	/// </summary>
	public class HeaterStateEventArgs : EventArgs
	{
		/// <summary>
		/// True if the heater is now enabled.
		/// </summary>
		public bool State { get; private set; }

		public HeaterStateEventArgs (bool state)
		{
			State = state;
		}
	}
}
