/*
 * Builds the text command table for a heater card, where each command name maps to a handler that
 * reports, or reports and sets, one HeaterCard value. Handlers receive the CommandData and return
 * the reply string. Most pass it to a Command helper along with a getter lambda and, where the
 * value is writable, a setter lambda.
 */
using System;
using System.Collections.Generic;

using Obvavia.LLII_Core;

using Obvavia.LLII_Server;
using Obvavia.LLII_Server.Util;

namespace TelleBex.Server
{
	public static class H1Commands
	{
		/// <summary>
		/// A new dictionary is built on every call. A repeated key in the initializer would throw
		/// ArgumentException here, because the initializer calls Add. Keys are matched with the
		/// default case-sensitive ordinal comparer.
		/// </summary>
		public static Dictionary<string, CommandTable.CommandDelegate> GetTable()
		{
			return new Dictionary<string, CommandTable.CommandDelegate>()
			{
				 { "V",        Volatile    },
				 { "TYPE",     Type        },
				 { "DESC",     Description },

				 { "TARGET",   TargetTemperature },
				 { "MAXTEMP",  MaxTemperature    },
				 { "MAXLOSS",  MaxLoss           },
				 { "DELAY",    TubeDelay         },
				 { "SCALE",    Scale             },

				 { "BP",       BathProportional   },
				 { "BI",       BathIntegral       },
				 { "BD",       BathDifferential   },

				 { "HP",       HeaterProportional },
				 { "HI",       HeaterIntegral     },
				 { "HD",       HeaterDifferential },

				 { "BATHTEMP",   BathTemp      },
				 { "HEATERTEMP", HeaterTemp    },
				 { "STATE",      State         },
				 { "HTARGET",    HeaterTarget  },
				 { "ENABLE",     Enable  },

			};
		}

		/// <summary>
		/// Only the zero-argument form is accepted. It replies with bath temperature, heater
		/// temperature, target and state in that fixed order, and any argument gets the
		/// InvalidNumArgs reply.
		/// </summary>
		private static string Volatile(CommandData data)
		{
			if(data.Length == 0)
			{
				var card = Command.GetCard<HeaterCard>(data);

				return Command.Volatile(new string[] { card.BathTemp.ToString(), card.HeaterTemp.ToString(), card.TargetTemperature.ToString(), card.State.ToString() });
			}

			else
			{
				return data.InvalidNumArgs();
			}
		}

		private static string Type(CommandData data)
		{
			// The setter lambda's parameter type (ushort here, double or string elsewhere) fixes
			// the value type GetSet works with.
			return Command.GetSet(data, (HeaterCard c) => c.Type, (HeaterCard c, ushort v) => {c.Type = v;});
		}

		private static string Description(CommandData data)
		{
			return Command.GetSet(data, (HeaterCard c) => c.Description, (HeaterCard c, string v) => { c.Description = v; });
		}

		private static string TargetTemperature(CommandData data)
		{
			return Command.GetSet(data, (HeaterCard c) => c.TargetTemperature, (HeaterCard c, double v) => {c.TargetTemperature = v;});
		}

		private static string MaxTemperature(CommandData data)
		{
			return Command.GetSet(data, (HeaterCard c) => c.MaxTemperature, (HeaterCard c, double v) => {c.MaxTemperature = v;});
		}

		private static string MaxLoss(CommandData data)
		{
			return Command.GetSet(data, (HeaterCard c) => c.MaxLoss, (HeaterCard c, double v) => {c.MaxLoss = v;});
		}

		private static string TubeDelay(CommandData data)
		{
			return Command.GetSet(data, (HeaterCard c) => c.TubeDelay, (HeaterCard c, double v) => {c.TubeDelay = v;});
		}

		private static string Scale(CommandData data)
		{
			return Command.GetSet(data, (HeaterCard c) => c.Scale, (HeaterCard c, double v) => {c.Scale = v;});
		}

		private static string BathProportional(CommandData data)
		{
			// The setter copies the whole BathGain, changes one field and assigns the copy back.
			// This way the card's BathGain setter runs with the other two gains unchanged. If the
			// gain type is a value type, assigning c.BathGain.Proportional directly would not
			// compile.
			return Command.GetSet(data, (HeaterCard c) => c.BathGain.Proportional, (HeaterCard c, int v) => {var g = c.BathGain; g.Proportional = v; c.BathGain = g;});
		}

		private static string BathIntegral(CommandData data)
		{
			return Command.GetSet(data, (HeaterCard c) => c.BathGain.Integral, (HeaterCard c, int v) => {var g = c.BathGain; g.Integral = v; c.BathGain = g;});
		}

		private static string BathDifferential(CommandData data)
		{
			return Command.GetSet(data, (HeaterCard c) => c.BathGain.Differential, (HeaterCard c, int v) => {var g = c.BathGain; g.Differential = v; c.BathGain = g;});
		}

		private static string HeaterProportional(CommandData data)
		{
			// This uses the same copy, change and write-back pattern on HeaterGain.
			return Command.GetSet(data, (HeaterCard c) => c.HeaterGain.Proportional, (HeaterCard c, int v) => {var g = c.HeaterGain; g.Proportional = v; c.HeaterGain = g;});
		}

		private static string HeaterIntegral(CommandData data)
		{
			return Command.GetSet(data, (HeaterCard c) => c.HeaterGain.Integral, (HeaterCard c, int v) => {var g = c.HeaterGain; g.Integral = v; c.HeaterGain = g;});
		}

		private static string HeaterDifferential(CommandData data)
		{
			return Command.GetSet(data, (HeaterCard c) => c.HeaterGain.Differential, (HeaterCard c, int v) => {var g = c.HeaterGain; g.Differential = v; c.HeaterGain = g;});
		}

		/// <summary>
		/// Command.Get is given no setter, so this command and the next three can only report
		/// values.
		/// </summary>
		private static string BathTemp(CommandData data)
		{
			return Command.Get(data, (HeaterCard c) => c.BathTemp);
		}

		private static string HeaterTemp(CommandData data)
		{
			return Command.Get(data, (HeaterCard c) => c.HeaterTemp);
		}

		private static string State(CommandData data)
		{
			return Command.Get(data, (HeaterCard c) => c.State);
		}

		private static string HeaterTarget(CommandData data)
		{
			return Command.Get(data, (HeaterCard c) => c.HeaterTarget);
		}

		private static string Enable(CommandData data)
		{
			// Enable is the only command here that uses GetSetBool, for the bool Enabled flag.
			return Command.GetSetBool(data, (HeaterCard c) => c.Enabled, (HeaterCard c, bool v) => {c.Enabled = v;});
		}
	}
}
