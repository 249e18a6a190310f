// PLACEHOLDER until issue 9 writes the card: only the constructor Core.cs and Finder.cs call.
namespace Obvavia.LLII_Core
{
    public class Heater2Card : Card
    {
        public Heater2Card(IConnection connection, bool talk) : base(connection) { }
    }
}
