namespace Obvavia.LLII_Core
{
	/// <summary>
	/// The gains of one control loop of a <see cref="HeaterCard"/> (HP, HI, HD for the heater, BP, BI, BD for the bath).
	/// </summary>
	public struct PID_t
	{
		public int Proportional;
		public int Integral;
		public int Differential;
	}
}
