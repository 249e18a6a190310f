using Obvavia.LLII_Server;
using Obvavia.LLII_Server.Util;

namespace TelleBex.Server
{
    public static partial class M2Commands
    {
        /// <summary>
        /// The values the card polls, in one answer: position X, Y, Z, A, moving (1/0), the limits and the joystick
        /// percentages X, Y, Z, A.
        /// </summary>
        private static string Volatile(CommandData data)
        {
            switch (data.Length)
            {
                case 0:
                    {
                        var card = GetCard(data);

                        return Command.Volatile
                        (
                            card.PositionX.ToString(),
                            card.PositionY.ToString(),
                            card.PositionZ.ToString(),
                            card.PositionA.ToString(),
                            card.IsMoving ? "1" : "0",
                            card.Limits.ToString(),
                            card.XPercent.ToString(),
                            card.YPercent.ToString(),
                            card.ZPercent.ToString(),
                            card.APercent.ToString()
                        );
                    }

                default:
                    return data.InvalidNumArgs();
            }
        }
    }
}
