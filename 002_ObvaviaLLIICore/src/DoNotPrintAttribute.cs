using System;

namespace Obvavia.LLII_Core
{
	/// <summary>
	/// Specifies that the value of a property should not be logged.
	/// </summary>
	public class DoNotPrintAttribute : Attribute
	{
		/// <summary>
		/// Marker only; it carries no data.
		/// </summary>
		public DoNotPrintAttribute ( )
		{
		}
	}
}
