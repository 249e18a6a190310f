using System;

namespace Obvavia.LLII_Core
{
	/// <summary>
	/// Raised when a card changes type.
	/// </summary>
	public class TypeChangedEventArgs : EventArgs
	{
		public SubType_t From { get; private set; }

		public SubType_t To { get; private set; }

		public TypeChangedEventArgs (SubType_t from, SubType_t to)
		{
			From = from;
			To = to;
		}
	}
}
