using System;

namespace Obvavia.LLII_Core
{
	/// <summary>
	/// Raised when a card stops following; holds the point where it stopped.
	/// </summary>
	public class StoppedFollowingEventArgs : EventArgs
	{
		public PointView Point { get; private set; }

		public StoppedFollowingEventArgs (PointView point)
		{
			Point = point;
		}
	}
}
