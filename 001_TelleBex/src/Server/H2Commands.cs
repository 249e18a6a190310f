/*
 * Maps text command names to handlers that read or change a Heater2Card taken from the command
 * data. GetTable is the entry point: it returns the name-to-handler dictionary, and each handler
 * passes a getter lambda, and for writable settings a setter lambda, to the shared Command helpers
 * (Get, GetSet, GetBool, GetSetBool). Commands with only a getter are read-only. Volatile bundles
 * the live readings into one reply. The handlers keep no state of their own, so every value read
 * or written lives on the card.
 */
using Obvavia.LLII_Core;
using Obvavia.LLII_Server;
using Obvavia.LLII_Server.Util;
using System;
using System.Collections.Generic;

namespace TelleBex.Server
{
	public static class H2Commands
	{
		/// <summary>
		/// Builds a new dictionary on every call. The default string comparer is used, so command
		/// names are case-sensitive. A repeated key in the initializer would throw
		/// ArgumentException when this method runs.
		/// </summary>
		public static Dictionary<string, CommandTable.CommandDelegate> GetTable()
		{
			return new Dictionary<string, CommandTable.CommandDelegate>()
			{
				{"V",			Volatile},

				{"TYPE",		Type},
				{"HWREV",		HWRev},
				{"SERIAL",		Serial},
				{"UID",			UID},
				{"ID",			ID},
				{"DESC",		Description},

				{"BATHTEMP",	BathTemp},
				{"BATHCON",		BathConnected},

				{"HEATERTEMP",	HeaterTemp},
				{"HEATERCON",	HeaterConnected},

				{"ACURRENT",	ACurrent},
				{"TCURRENT",	TCurrent},

				{"TARGET",		Target},
				{"ENABLE",		Enable},

				{"RDEBUG",		RDebug},
				{"PDEBUG",		PDebug},
				{"IDEBUG",		IDebug},
				{"DDEBUG",		DDebug},

				{"BP",			BathProportional},
				{"BI",			BathIntegral},
				{"BD",			BathDifferential},

				{"STABLE",		Stable},
				{"DRY",			Dry},
				{"BOFFSET",		BathOffset},
				{"HOFFSET",		HeaterOffset},

				{"MAXCURRENT",  MaxCurrent },
				{"MAXHTEMP",    MaxHeaterTemp },
				{"MAXTDIF",     MaxTempDif },

				{"PIDTICK",		PIDTick },
				{"VALVE",		Valve },
				{"VLOW",		VLow },
				{"VHIGH",		VHigh },
				{"VTIME",		VTime },
				{"VMODE",		VMode },
				{"VONSTATE",	VOnState },
				{"VTTL",		VTTL},
				{"VPRES",		ValvePresent},
				{"SENSTIME",	SensTime }
			};
		}

		/// <summary>
		/// Returns the live card readings in one reply. It takes no arguments, and any argument
		/// count other than zero gets the InvalidNumArgs reply instead.
		/// </summary>
		private static string Volatile(CommandData data)
		{
			if (data.Length == 0)
			{
				Heater2Card card = Command.GetCard<Heater2Card>(data);

				// The argument order fixes each field's position in the reply, so reordering these
				// changes how the reply is read by position. Flags are sent as "1" or "0". Numbers
				// go through ToString() with no format, so the current culture sets the decimal
				// separator.
				return Command.Volatile
				(
					card.BathTemp.ToString(),
					card.BathConnected ? "1" : "0",
					card.HeaterTemp.ToString(),
					card.HeaterConnected ? "1" : "0",
					card.ACurrent.ToString(),
					card.TCurrent.ToString(),
					card.Valve.ToString(),
					card.TargetTemperature.ToString(),
					card.Enabled ? "1" : "0",
					card.RDebug.ToString(),
					card.PDebug.ToString(),
					card.IDebug.ToString(),
					card.DDebug.ToString(),
					card.Stable.ToString(),
					card.Dry.ToString()
				);
			}
			else
			{
				return data.InvalidNumArgs();
			}
		}


		/// <summary>
		/// Type is readable and writable as a UInt16, unlike the identity fields below it, which
		/// have no setter.
		/// </summary>
		private static string Type(CommandData data)
		{
			return Command.GetSet<Heater2Card, UInt16>(data,
				(c) => c.Type,
				(c,v) => c.Type = v);
		}

		/// <summary>
		/// Read-only: with no setter passed, the command only reports the hardware revision string.
		/// </summary>
		private static string HWRev(CommandData data)
		{
			return Command.Get<Heater2Card, string>(data,
				(c) => c.HWRev);
		}

		private static string Serial(CommandData data)
		{
			return Command.Get<Heater2Card, string>(data,
				(c) => c.Serial);
		}

		private static string UID(CommandData data)
		{
			return Command.Get<Heater2Card, string>(data,
				(c) => c.UID);
		}

		private static string ID(CommandData data)
		{
			return Command.Get<Heater2Card, byte>(data,
				(c) => c.ID);
		}


		private static string Description(CommandData data)
		{
			return	Command.GetSet<Heater2Card,string>(data,
				(c) => c.Description,
				(c, v) => c.Description = v);
		}

		private static string BathTemp(CommandData data)
		{
			return Command.Get<Heater2Card, Double>(data, (c) => c.BathTemp);
		}

		/// <summary>
		/// GetBool is used instead of Get so the flag is reported through the helper's boolean form
		/// rather than as a plain value.
		/// </summary>
		private static string BathConnected(CommandData data)
		{
			return Command.GetBool<Heater2Card>(data, (c) => c.BathConnected);
		}

		private static string HeaterTemp(CommandData data)
		{
			return Command.Get<Heater2Card,Double>(data, (c) => c.HeaterTemp);
		}

		private static string HeaterConnected(CommandData data)
		{
			return Command.GetBool<Heater2Card>(data, (c) => c.HeaterConnected);
		}

		private static string ACurrent(CommandData data)
		{
			return Command.Get<Heater2Card, Double>(data, (c) => c.ACurrent);
		}

		private static string TCurrent(CommandData data)
		{
			return Command.Get<Heater2Card, Double>(data, (c) => c.TCurrent);
		}

		private static string Target(CommandData data)
		{
			// The target temperature is read and written as a Double, and it is the same value
			// Volatile reports in its eighth field.
			return Command.GetSet<Heater2Card, Double>(data, (c) => c.TargetTemperature, (c, v) => c.TargetTemperature = v);
		}

		private static string Enable(CommandData data)
		{
			// GetSetBool handles both reading and setting the flag, and it is the only writable
			// boolean here apart from VTTL.
			return Command.GetSetBool<Heater2Card>(data, 
				(c) => c.Enabled,
				(c, v) => c.Enabled = v);
		}

		private static string RDebug(CommandData data)
		{
			return Command.Get<Heater2Card, Double>(data, (c) => c.RDebug);
		}
		private static string PDebug(CommandData data)
		{
			return Command.Get<Heater2Card, Double>(data, (c) => c.PDebug);
		}

		private static string IDebug(CommandData data)
		{
			return Command.Get<Heater2Card, Double>(data, (c) => c.IDebug);
		}

		private static string DDebug(CommandData data)
		{
			return Command.Get<Heater2Card, Double>(data, (c) => c.DDebug);
		}

		/// <summary>
		/// The P gain is read and written as a Single, while the bath temperature values are
		/// Double.
		/// </summary>
		private static string BathProportional(CommandData data)
		{
			return Command.GetSet<Heater2Card, Single>(data,
				(c) => c.Gains.P,
				(c,v) =>
				{
					PID2 gains = c.Gains;
					gains.P = v;
					c.Gains = gains;
				});
		}
		private static string BathIntegral(CommandData data)
		{
			return Command.GetSet<Heater2Card, Single>(data,
				(c) => c.Gains.I,
				(c, v) =>
				{
					PID2 gains = c.Gains;
					gains.I = v;
					c.Gains = gains;
				});
		}

		private static string BathDifferential(CommandData data)
		{
			return Command.GetSet<Heater2Card, Single>(data,
				(c) => c.Gains.D,
				(c, v) =>
				{
					PID2 gains = c.Gains;
					gains.D = v;
					c.Gains = gains;
				});
		}

		private static string Stable(CommandData data)
		{
			// Stable and Dry are read-only bytes, and they are also the last two fields of the
			// Volatile reply.
			return Command.Get<Heater2Card, byte>(data, (c) => c.Stable);
		}

		private static string Dry(CommandData data)
		{
			return Command.Get<Heater2Card, byte>(data, (c) => c.Dry);
		}

		private static string BathOffset(CommandData data)
		{
			return Command.GetSet<Heater2Card, double>(data, (c) => c.BathOffset, (c, v) => c.BathOffset = v);
		}

		private static string HeaterOffset(CommandData data)
		{
			return Command.GetSet<Heater2Card, double>(data, (c) => c.HeaterOffset, (c, v) => c.HeaterOffset = v);
		}

		private static string MaxCurrent(CommandData data)
		{
			// MaxCurrent is a UInt16, unlike the Double current readings ACURRENT and TCURRENT.
			return Command.GetSet<Heater2Card, UInt16>(data, (c) => c.MaxCurrent, (c, v) => c.MaxCurrent = v);
		}

		private static string MaxHeaterTemp(CommandData data)
		{
			return Command.GetSet<Heater2Card, double>(data, (c) => c.MaxHeaterTemp, (c, v) => c.MaxHeaterTemp = v);
		}
		private static string MaxTempDif(CommandData data)
		{
			return Command.GetSet<Heater2Card, double>(data, (c) => c.MaxTempDif, (c, v) => c.MaxTempDif = v);
		}

		private static string PIDTick(CommandData arg)
		{
			// The tick is exposed as a uint.
			return Command.GetSet<Heater2Card, uint>(arg, 
				(c) => c.PIDTick, 
				(c, v) => c.PIDTick = v
			);
		}
		private static string Valve(CommandData arg)
		{
			return Command.GetSet<Heater2Card, byte>(arg,
				(c) => c.Valve,
				(c, v) => c.Valve = v
			);
		}
		private static string VLow(CommandData arg)
		{
			return Command.GetSet<Heater2Card, double>(arg, 
				(c) => c.VLow, 
				(c,v) => c.VLow = v
			);
		}
		private static string VHigh(CommandData arg)
		{
			return Command.GetSet<Heater2Card, double>(arg, 
				(c) => c.VHigh, 
				(c, v) => c.VHigh = v
			);
		}
		private static string VTime(CommandData arg)
		{
			return Command.GetSet<Heater2Card, uint>(arg, 
				(c) => c.VTime, 
				(c, v) => c.VTime = v
			);

		}
		/// <summary>
		/// VMode is sent as a byte. The setter casts it to ValveMode, and because a C# enum cast
		/// does no range check, any byte value is stored, including ones that match no named
		/// member.
		/// </summary>
		private static string VMode(CommandData arg)
		{
			return Command.GetSet<Heater2Card, byte>(arg, 
				(c) => (byte)c.VMode, 
				(c, v) => c.VMode = (ValveMode)v
			);
		}
		private static string VOnState(CommandData arg)
		{
			return Command.GetSet<Heater2Card, byte>(arg, 
				(c) => c.VOnState, 
				(c, v) => c.VOnState = v
			);
		}
		private static string VTTL(CommandData arg)
		{
			// Boolean setting handled through GetSetBool, like ENABLE.
			return Command.GetSetBool<Heater2Card>(arg, 
				(c) => c.VTTL, 
				(c,v) => c.VTTL = v);
		}

		/// <summary>
		/// Registered as VPRES. It reads ValvesPresent and has no setter.
		/// </summary>
		private static string ValvePresent(CommandData data)
		{
			return Command.Get<Heater2Card, byte>(data, (c) => c.ValvesPresent);
		}

		private static string SensTime(CommandData data)
		{
			// The sensor time is handled as a UInt16, which limits it to the range 0 to 65535.
			return Command.GetSet<Heater2Card, UInt16>(data, (c) => c.SensTime, (c, v) => c.SensTime = v);
		}
	}
}
