/*
 * Names the phases of a point-to-point move as bytes 0 to 10, from Idle through Stop.
 */
namespace Obvavia.LLII_Core.Demo_2.Cards.Motion_2
{
    public enum M2_P2P_MovePhase : byte
    {
        Idle = 0,
        FirstUp = 1,
        Jerk1 = 2,
        FixedAcceleration = 3,
        Jerk2 = 4,
        FixedVelocity = 5,
        Jerk3 = 6,
        FixedDeceleration = 7,
        Jerk4 = 8,
        FirstDown = 9,
        Stop = 10
    }
}
