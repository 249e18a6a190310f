using System;

namespace Obvavia.LLII_Core
{
	public class ValveEventArgs : EventArgs
	{
		private ushort m_Valve;

		public ushort Valve
		{
			get { return m_Valve; }
			set { m_Valve = value; }
		}

		public ValveEventArgs ()
		{

		}
	}
}
