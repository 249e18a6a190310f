// PLACEHOLDER until issue 8 writes the card: only the constructor Core.cs and Finder.cs call.
namespace Obvavia.LLII_Core
{
    public class StAmp2Card : Card
    {
        public StAmp2Card(IConnection connection) : base(connection) { }
    }
}
