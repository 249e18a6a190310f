using System;
using Obvavia.LLII_Core;
using Xunit;

namespace TelleBex.Tests
{
    /// <summary>
    /// The demo cards as the program makes them when no card is found: <see cref="Core.PopulateDemo"/> once for
    /// every test class of the "Demo" collection; the cards are found in <see cref="Core.Cards"/>.
    /// </summary>
    public class DemoFixture : IDisposable
    {
        public DemoFixture()
        {
            Core.DisposeCards();
            Core.PopulateDemo();
        }

        public void Dispose()
        {
            Core.DisposeCards();
        }
    }

    [CollectionDefinition("Demo")]
    public class DemoCollection : ICollectionFixture<DemoFixture>
    {
    }
}
