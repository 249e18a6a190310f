/*
 * Checks the shared demo MotionCard's moves against its polled position. Absolute moves reach
 * their target and also show in raw units. A saved point is returned to. A second move given while
 * the card moves is ignored.
 */
using System;
using System.Linq;
using Obvavia.LLII_Core;
using Xunit;

namespace TelleBex.Tests.Cards
{
    [Collection("Demo")]
    public class MotionCardTests
    {
        private readonly MotionCard _Card = Core.Cards.OfType<MotionCard>().First();

        private bool ArrivesAt(Position target)
        {
            // Positions are compared exactly, not within a tolerance, so the card must report the
            // target itself.
            return DemoFixture.WaitFor(() => !_Card.IsMoving && _Card.Position == target);
        }

        private static Position At(double x, double y, double z)
        {
            return new Position { X = x, Y = y, Z = z };
        }

        [Fact]
        public void MoveAbsolute_ThePolledPositionReachesTheTarget()
        {
            Position start = _Card.Position;
            Position target = At(start.X + 20, start.Y - 10, start.Z + 5.5);
            try
            {
                _Card.MoveAbsolute(target.X, target.Y, target.Z);
                Assert.True(ArrivesAt(target));
                // The raw position is ten times the position, so 5.5 in Z reads 55 raw.
                Assert.Equal(At(target.X * 10, target.Y * 10, target.Z * 10), _Card.RawPosition);
            }
            finally
            {
                _Card.MoveAbsolute(start.X, start.Y, start.Z);
                ArrivesAt(start);
            }
        }

        [Fact]
        public void GotoPoint_GoesBackToTheSavedPoint()
        {
            // Waits for any earlier motion to end, so the saved point is a resting position.
            Assert.True(DemoFixture.WaitFor(() => !_Card.IsMoving));
            Position saved = _Card.Position;
            try
            {
                _Card.ClearPoints();
                _Card.SavePoint();
                _Card.MoveRelative(15, 0, -5);
                Assert.True(ArrivesAt(At(saved.X + 15, saved.Y, saved.Z - 5)));
                _Card.GotoPoint();
                Assert.True(ArrivesAt(saved));
            }
            finally
            {
                _Card.ClearPoints();
            }
        }

        [Fact]
        public void MoveAbsolute_IsRefusedWhileTheCardMoves()
        {
            Position start = _Card.Position;
            Position first = At(start.X + 30, start.Y, start.Z);
            try
            {
                _Card.MoveAbsolute(first.X, first.Y, first.Z);
                // This move arrives while the first still runs, so it must be dropped: the card
                // ends at first, not at start.X - 30.
                _Card.MoveAbsolute(start.X - 30, start.Y, start.Z);
                Assert.True(ArrivesAt(first));
            }
            finally
            {
                _Card.MoveAbsolute(start.X, start.Y, start.Z);
                ArrivesAt(start);
            }
        }
    }
}
