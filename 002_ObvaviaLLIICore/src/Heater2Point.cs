using System;
using Obvavia.LLII_Core.Util;

namespace Obvavia.LLII_Core
{
	/// <summary>
	/// One reading of a <see cref="Heater2Card"/>: its temperatures, currents and the terms of its PID loop.
	/// </summary>
	public class Heater2Point
	{
		private double m_Bath;

		private double m_Heater;

		/// <summary>
		/// When the reading was taken.
		/// </summary>
		public DateTime Time { get; private set; }

		/// <summary>
		/// The actual heater current.
		/// </summary>
		public double ACurrent { get; private set; }

		/// <summary>
		/// The heater current the PID loop asks for.
		/// </summary>
		public double TCurrent { get; private set; }

		/// <summary>
		/// The PID loop's result.
		/// </summary>
		public double R { get; private set; }

		/// <summary>
		/// The proportional term.
		/// </summary>
		public double P { get; private set; }

		/// <summary>
		/// The integral term.
		/// </summary>
		public double I { get; private set; }

		/// <summary>
		/// The differential term.
		/// </summary>
		public double D { get; private set; }

		/// <param name="units">The units <paramref name="bath"/> and <paramref name="heater"/> are in</param>
		public Heater2Point (DateTime time, double bath, double heater, double aCurrent, double tCurrent, double r, double p, double i, double d, HeaterUnits units)
		{
			Time = time;
			m_Bath = UnitConvert.Temperature(units, HeaterUnits.Celsius, bath);
			m_Heater = UnitConvert.Temperature(units, HeaterUnits.Celsius, heater);
			ACurrent = aCurrent;
			TCurrent = tCurrent;
			R = r;
			P = p;
			I = i;
			D = d;
		}

		/// <summary>
		/// The bath temperature in <paramref name="units"/>.
		/// </summary>
		public double BathInUnits (HeaterUnits units)
		{
			return UnitConvert.Temperature(HeaterUnits.Celsius, units, m_Bath);
		}

		/// <summary>
		/// The heater temperature in <paramref name="units"/>.
		/// </summary>
		public double HeaterInUnits (HeaterUnits units)
		{
			return UnitConvert.Temperature(HeaterUnits.Celsius, units, m_Heater);
		}
	}
}
