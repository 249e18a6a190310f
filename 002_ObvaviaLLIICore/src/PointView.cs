// PLACEHOLDER until issue 10 writes it (IMotionCard.StopedFollowing).
namespace Obvavia.LLII_Core
{
    public class PointView { }
}
