/*
 * Loads the shipped controller mapping from the test's output folder and plays a stick deflection
 * and the A button through it on the shared demo Motion2Card. The stick must start a velocity move
 * in X, and the button must stop it. A second test checks that Poll finds no controller where
 * XInput is absent.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util.XInput;
using TelleBex.Controller;
using Xunit;

namespace TelleBex.Tests.Controller
{
    [Collection("Demo")]
    public class M2ControllerMappingTests
    {
        private readonly Motion2Card _Card = Core.Cards.OfType<Motion2Card>().First();

        [Fact]
        public void ShippedMapping_StickMovesTheCardAtAVelocity_StopButtonStopsIt()
        {
            M2ControllerMapping mapping;
            using (FileStream file = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "M2ControllerMapping.xml")))
            {
                mapping = (M2ControllerMapping)new XmlSerializer(typeof(M2ControllerMapping)).Deserialize(file);
            }
            Assert.True(DemoFixture.WaitFor(() => !_Card.IsMoving));
            Position start = _Card.Position;
            try
            {
                // Full positive X on the first stick with the second stick at rest, so the card
                // must start moving with X rising.
                mapping.ProformAxis(_Card, new StickVector(short.MaxValue, 0, 7849), new StickVector(0, 0, 0), 0, 0);
                Assert.True(DemoFixture.WaitFor(() => _Card.IsMoving && _Card.PositionX > start.X));

                mapping.ProformButton(_Card, mapping.A);
                Assert.True(DemoFixture.WaitFor(() => !_Card.IsMoving));
                double stopped = _Card.PositionX;
                // X is still unchanged after 300 ms, so no velocity is left applied.
                Thread.Sleep(300);
                Assert.Equal(stopped, _Card.PositionX);
            }
            finally
            {
                _Card.Stop();
                DemoFixture.WaitFor(() => !_Card.IsMoving);
                // Setting Position puts the card back where the test started.
                _Card.Position = start;
            }
        }

        [Fact]
        public void PollWithoutXInputFindsNoController()
        {
            Assert.False(new XBoxController().Poll());
        }
    }
}
