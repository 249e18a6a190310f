using System;

namespace Obvavia.LLII_Core
{
	/// <summary>
	/// One reading of a <see cref="HeaterCard"/>'s history, in hundredths of a degree Celsius as the card answers them.
	/// </summary>
	public class HeaterPoint
	{
		private int m_BathTemp;

		private int m_HeaterTemp;

		private int m_HeaterTarget;

		/// <summary>
		/// When the reading was taken.
		/// </summary>
		public DateTime Time { get; private set; }

		public HeaterPoint (DateTime time, int bathTemp, int heaterTemp, int heaterTarget)
		{
			Time = time;
			m_BathTemp = bathTemp;
			m_HeaterTemp = heaterTemp;
			m_HeaterTarget = heaterTarget;
		}

		/// <summary>
		/// The bath temperature in hundredths of a degree Celsius.
		/// </summary>
		public double BathTempDouble ()
		{
			return m_BathTemp;
		}

		/// <summary>
		/// The heater temperature in hundredths of a degree Celsius.
		/// </summary>
		public double HeaterTempDouble ()
		{
			return m_HeaterTemp;
		}

		/// <summary>
		/// The heater's target in hundredths of a degree Celsius.
		/// </summary>
		public double HeaterTargetDouble ()
		{
			return m_HeaterTarget;
		}
	}
}
