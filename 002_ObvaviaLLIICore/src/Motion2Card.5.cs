// PLACEHOLDER until issue 10 writes Motion2Card's missing part (its other four files are left out meanwhile).
namespace Obvavia.LLII_Core
{
    public partial class Motion2Card : Card
    {
        public Motion2Card(IConnection connection, bool talk) : base(connection) { }
    }
}
