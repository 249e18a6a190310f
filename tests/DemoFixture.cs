using System;
using System.Diagnostics;
using System.Threading;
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
            // Cleared first, so cards made earlier are not counted with the demo set.
            Core.DisposeCards();
            Core.PopulateDemo();
        }

        public void Dispose()
        {
            Core.DisposeCards();
        }

        /// <summary>
        /// Waits (5 s at most) for the demo cards' timers and the cards' polling to make <paramref name="condition"/> true.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // Returns false after 5 s, so the caller's assertion fails instead of the test
                // hanging.
                if (watch.ElapsedMilliseconds > 5000) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }

    /// <summary>
    /// Test classes in this collection share one DemoFixture, and xUnit does not run them in
    /// parallel with each other.
    /// </summary>
    [CollectionDefinition("Demo")]
    public class DemoCollection : ICollectionFixture<DemoFixture>
    {
    }
}
