using Obvavia.LLII_Core;
using Obvavia.LLII_Server;
using Obvavia.LLII_Server.Util;

namespace TelleBex.Server
{
    public static partial class M1Commands
    {
        /// <summary>
        /// The values the card polls, in one answer: position X, Y, Z, A, moving (1/0) and the limits.
        /// </summary>
        private static string Volatile(CommandData data)
        {
            if (data.Length == 0)
            {
                var card = Command.GetCard<MotionCard>(data);

                return Command.Volatile(new string[] { card.PositionX.ToString(), card.PositionY.ToString(), card.PositionZ.ToString(),
                    card.PositionA.ToString(), card.IsMoving ? "1" : "0", card.Limits.ToString() });
            }
            return data.InvalidNumArgs();
        }
    }
}
