using System;
using System.Linq;
using System.Threading;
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
        public void StickMovesTheCardAtAVelocity_StopButtonStopsIt()
        {
            M2ControllerMapping mapping = new M2ControllerMapping
            {
                LeftThumb_X = M2ControllerMapping.AxisFunctions.X,
                X_Sensitivity = 500
            };
            Assert.True(DemoFixture.WaitFor(() => !_Card.IsMoving));
            Position start = _Card.Position;
            try
            {
                mapping.ProformAxis(_Card, new StickVector(short.MaxValue, 0, 7849), new StickVector(0, 0, 0), 0, 0);
                Assert.True(DemoFixture.WaitFor(() => _Card.IsMoving && _Card.PositionX > start.X));

                mapping.ProformButton(_Card, M2ControllerMapping.ButtonFunctions.Stop);
                Assert.True(DemoFixture.WaitFor(() => !_Card.IsMoving));
                double stopped = _Card.PositionX;
                Thread.Sleep(300);
                Assert.Equal(stopped, _Card.PositionX);
            }
            finally
            {
                _Card.Stop();
                DemoFixture.WaitFor(() => !_Card.IsMoving);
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
