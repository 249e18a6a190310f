// PLACEHOLDER until issue 6 writes the card: only the constructor Core.cs and Finder.cs call.
namespace Obvavia.LLII_Core
{
    public class HeaterCard : Card
    {
        public HeaterCard(IConnection connection) : base(connection) { }
    }
}
