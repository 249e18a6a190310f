// PLACEHOLDER until issue 7 writes the card: only the constructor Core.cs and Finder.cs call.
namespace Obvavia.LLII_Core
{
    public class PerfusionCard : Card
    {
        public PerfusionCard(IConnection connection) : base(connection) { }
    }
}
