// PLACEHOLDER until issue 10 writes it (IMotionCard.Points).
namespace Obvavia.LLII_Core
{
    public class PointsView { }
}
