using System;

namespace Obvavia.LLII_Core
{
	public class ValveEventArgs : EventArgs
	{
		private ushort m_Valve;

		private bool m_ValveState;

		public ushort Valve
		{
			get { return m_Valve; }
			set { m_Valve = value; }
		}

		/// <summary>
		/// True if the valve was opened (a two-way valve switched over).
		/// </summary>
		public bool ValveState
		{
			get { return m_ValveState; }
			set { m_ValveState = value; }
		}

		/// <summary>
		/// Valve is 0 and ValveState false until set.
		/// </summary>
		public ValveEventArgs ()
		{

		}
	}
}
