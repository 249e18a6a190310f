/*
 * Exposes a perfusion card's settings as named text commands. GetTable maps each command word to a
 * handler that takes CommandData and returns a reply string. Most handlers pass a getter and a
 * setter lambda to Command.GetSet, so one word serves both reading and writing a PerfusionCard
 * property. ID only reads, and V returns several values in one reply.
 */
using System.Collections.Generic;
using Obvavia.LLII_Core;
using Obvavia.LLII_Server;
using Obvavia.LLII_Server.Util;

namespace TelleBex.Server
{
    public static class P1Commands
    {
        public static Dictionary<string, CommandTable.CommandDelegate> GetTable()
        {
            // A new dictionary is built on each call; because the collection initializer calls
            // Add, a repeated key would throw ArgumentException when the table is built.
            return new Dictionary<string, CommandTable.CommandDelegate>()
            {
                {"V", Volatile},
                {"ID", ID},
                {"TYPE", Type},
                {"DESC", Description},
                {"PIPE", Pipe},
                {"PSPEED", PumpSpeed},
                {"PPAUSEDSPEED", PumpSpeedWhenPaused},
                {"LOW", Low},
                {"VALVE", Valve},
                {"TWVALVE", TwoWayValve },
                {"BANKS", Banks },
                {"MLMIN", MlMin }
            };
        }

        private static string Volatile(CommandData data)
        {
            // Only the no-argument form is accepted; any argument returns the
            // invalid-argument-count reply, so V can be read but never set.
            if (data.Length == 0) // get
            {
                var card = Command.GetCard<PerfusionCard>(data);
                // Values are sent in a fixed order: valve state from Valves(), then pump speed,
                // then MlMin. Anything reading the reply depends on this order.
                return Command.Volatile(new string[] {
                    card.Valves().ToString(),
                    card.PumpSpeed.ToString(),
                    card.MlMin.ToString()});
            }
            return data.InvalidNumArgs();
        }

        private static string ID(CommandData data)
        {
            // No setter is supplied, so ID can only be read.
            return Command.Get<PerfusionCard, byte>(data, c => c.ID);
        }

        private static string Type(CommandData data)
        {
            return Command.GetSet<PerfusionCard, ushort>(data, c => c.Type, (c, v) => c.Type = v);
        }

        private static string Description(CommandData data)
        {
            return Command.GetSet<PerfusionCard, string>(data, c => c.Description, (c, v) => c.Description = v);
        }

        private static string Pipe(CommandData data)
        {
            return Command.GetSet<PerfusionCard, byte>(data, c => c.Pipe, (c, v) => c.Pipe = v);
        }

        private static string PumpSpeed(CommandData data)
        {
            return Command.GetSet<PerfusionCard, ushort>(data, c => c.PumpSpeed, (c, v) => c.PumpSpeed = v);
        }

        private static string PumpSpeedWhenPaused(CommandData data)
        {
            return Command.GetSet<PerfusionCard, ushort>(data, c => c.PumpSpeedWhenPaused, (c, v) => c.PumpSpeedWhenPaused = v);
        }

        private static string Low(CommandData data)
        {
            return Command.GetSet<PerfusionCard, ushort>(data, c => c.Low, (c, v) => c.Low = v);
        }

        private static string Valve(CommandData data)
        {
            // Valve and TwoWayValve use int, unlike the ushort settings above, and MlMin below
            // uses double.
            return Command.GetSet<PerfusionCard, int>(data, c => c.Valve, (c, v) => c.Valve = v);
        }

        private static string TwoWayValve(CommandData data)
        {
            return Command.GetSet<PerfusionCard, int>(data, c => c.TwoWayValve, (c, v) => c.TwoWayValve = v);
        }

        private static string Banks(CommandData data)
        {
            return Command.GetSet<PerfusionCard, ushort>(data, c => c.Banks, (c, v) => c.Banks = v);
        }

        private static string MlMin(CommandData data)
        {
            return Command.GetSet<PerfusionCard, double>(data, c => c.MlMin, (c, v) => c.MlMin = v);
        }
    }
}
