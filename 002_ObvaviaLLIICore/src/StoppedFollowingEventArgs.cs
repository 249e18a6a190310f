using System;

namespace Obvavia.LLII_Core
{
	/// <summary>
	/// Raised when a card stops following at a point.
	/// </summary>
	public class StoppedFollowingEventArgs : EventArgs
	{
		/// <summary>
		/// point is the place where the card stopped following, as shown in the point list.
		/// </summary>
		public StoppedFollowingEventArgs (PointView point)
		{
		}
	}
}
