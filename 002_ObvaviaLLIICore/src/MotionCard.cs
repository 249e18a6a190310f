// PLACEHOLDER until issue 5 writes the card: only the constructor Core.cs and Finder.cs call.
namespace Obvavia.LLII_Core
{
    public class MotionCard : Card
    {
        public MotionCard(IConnection connection) : base(connection) { }
    }
}
