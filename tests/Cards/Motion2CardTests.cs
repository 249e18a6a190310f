/*
 * xUnit tests that drive the first Motion2Card in Core.Cards through the demo and check moves,
 * stored points, dynamic home, creep, steps, following and read-back of card-kept settings. Each
 * test issues a command and then polls with ArrivesAt or DemoFixture.WaitFor, because the card
 * reaches its position or value some time after the call. The "Demo" collection keeps these tests
 * from running in parallel with the others in it, as all of them share one card. Every test that
 * changes points, offsets, settings or position restores them in a finally block, so the next test
 * starts from a known state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using Xunit;

namespace TelleBex.Tests.Cards
{
    [Collection("Demo")]
    public class Motion2CardTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so this lookup runs each time; First throws if no
        /// Motion2Card is present.
        /// </summary>
        private readonly Motion2Card _Card = Core.Cards.OfType<Motion2Card>().First();

        /// <summary>
        /// Waits until the card, polling the demo, has stopped at x, y, z (microns).
        /// </summary>
        private bool ArrivesAt(double x, double y, double z)
        {
            // The card must be stopped and within 0.01 micron on all three axes. The test asserts
            // on whatever WaitFor returns.
            return DemoFixture.WaitFor(() => !_Card.IsMoving && Math.Abs(_Card.PositionX - x) < 0.01 && Math.Abs(_Card.PositionY - y) < 0.01
                && Math.Abs(_Card.PositionZ - z) < 0.01);
        }

        [Fact]
        public void MoveAbsolute_IsReadBackOnceTheDemoHasMoved()
        {
            Position start = _Card.Position;
            // From a start of (0, 0, 0) the target is (30.5, -10, 20), and the second move returns
            // the card to where it was found.
            _Card.MoveAbsolute(start.X + 30.5, start.Y - 10, start.Z + 20);
            Assert.True(ArrivesAt(start.X + 30.5, start.Y - 10, start.Z + 20));

            _Card.MoveAbsolute(start.X, start.Y, start.Z);
            Assert.True(ArrivesAt(start.X, start.Y, start.Z));
        }

        [Fact]
        public void StoredPoints_MPlusThenMR_GoesToThePointsInTurn()
        {
            Position start = _Card.Position;
            // Clearing first means the count of 2 below refers only to the two points saved here.
            _Card.ClearPoints();
            try
            {
                _Card.SavePoint();//M+ at the start
                _Card.MoveRelative(20, 0, -10);
                Assert.True(ArrivesAt(start.X + 20, start.Y, start.Z - 10));
                _Card.SavePoint();//M+ there
                Assert.True(DemoFixture.WaitFor(() => _Card.M2Points.Count == 2));//The on-card point list, in raw units
                // A 20 micron move on X shows as 2000 raw and -10 microns on Z as -1000, so the
                // stored points hold 100 raw units per micron.
                Assert.Equal(2000, _Card.M2Points[1].X - _Card.M2Points[0].X);
                Assert.Equal(-1000, _Card.M2Points[1].Z - _Card.M2Points[0].Z);

                // With (0, 0, 0) and (20, 0, -10) stored, the first call wraps to the start and
                // the second goes on to the moved point.
                _Card.GotoPoint();//MR after the last stored: the first
                Assert.True(ArrivesAt(start.X, start.Y, start.Z));
                _Card.GotoPoint();
                Assert.True(ArrivesAt(start.X + 20, start.Y, start.Z - 10));
            }
            finally
            {
                // Cleanup runs even after a failed assertion; the result of ArrivesAt is ignored
                // here.
                _Card.ClearPoints();
                _Card.MoveAbsolute(start.X, start.Y, start.Z);
                ArrivesAt(start.X, start.Y, start.Z);
            }
        }

        [Fact]
        public void DynamicHomeIn_GoesBackToWhereHomeOutWasPressedLessTheOffset()
        {
            Position start = _Card.Position;
            try
            {
                // Dynamic home-in returns to where HomeOut was pressed, not to a fixed point.
                _Card.FixedHomeIn = false;
                _Card.Offset = new Position { Z = 5 };//Microns
                // Trace from (0, 0, 0): the home-out position is the start, the move goes to (20,
                // 0, 0), HomeOut returns to (0, 0, 0) and HomeIn goes back to (20, 0, -5), the Z
                // offset being subtracted.
                _Card.SetHomeOutPosition();
                _Card.MoveRelative(20, 0, 0);
                Assert.True(ArrivesAt(start.X + 20, start.Y, start.Z));
                _Card.HomeOut();
                Assert.True(ArrivesAt(start.X, start.Y, start.Z));
                _Card.HomeIn();
                Assert.True(ArrivesAt(start.X + 20, start.Y, start.Z - 5));
            }
            finally
            {
                _Card.Offset = new Position();
                _Card.MoveAbsolute(start.X, start.Y, start.Z);
                ArrivesAt(start.X, start.Y, start.Z);
            }
        }

        [Fact]
        public void Creep_BelowAStepATick_StillMovesTheWholeDistance()
        {
            Position start = _Card.Position;
            // 1 micron at 0.5 microns a second is about two seconds of creep, with each tick
            // moving less than a step. Z must still end exactly 1 higher.
            _Card.Creep(2, 1, 0.5);//Z by 1 micron at 0.5 microns a second
            Assert.True(ArrivesAt(start.X, start.Y, start.Z + 1));
        }

        [Fact]
        public void StepInAndOut_MoveZByTheStepSize()
        {
            Position start = _Card.Position;
            double before = _Card.StepSize;
            ushort type = _Card.Type;
            try
            {
                _Card.StepSize = 5;
                _Card.StepIn();
                Assert.True(ArrivesAt(start.X, start.Y, start.Z + 5));
                _Card.StepOut();
                Assert.True(ArrivesAt(start.X, start.Y, start.Z));

                // The same in/out pair is repeated with the approach off, so StepIn still moves Z
                // by +5. The original Type is restored in finally.
                _Card.Type = (ushort)SubType_t.IVM_3000;//approach is off
                _Card.StepIn();
                Assert.True(ArrivesAt(start.X, start.Y, start.Z + 5));
                _Card.StepOut();
                Assert.True(ArrivesAt(start.X, start.Y, start.Z));
            }
            finally
            {
                _Card.StepSize = before;
                _Card.Type = type;
            }
        }

        [Fact]
        public void Follow_MovesWithTheMasterFromWhereFollowingWasZeroed()
        {
            MotionCard master = Core.Cards.OfType<MotionCard>().First();
            Position start = _Card.Position, masterStart = master.Position;
            // FollowMaster is static, so it is cleared in finally to keep other tests from
            // following.
            FollowController.FollowMaster = master;
            try
            {
                _Card.LLFollowEnable = true;
                // Zeroing makes the master's later moves count from here, so a (10, -5, 0) master
                // move puts the card at start plus (10, -5, 0).
                _Card.ZeroFollow();
                master.MoveRelative(10, -5, 0);
                Assert.True(ArrivesAt(start.X + 10, start.Y - 5, start.Z));
            }
            finally
            {
                _Card.LLFollowEnable = false;
                FollowController.FollowMaster = null;
                master.MoveAbsolute(masterStart.X, masterStart.Y, masterStart.Z);
                _Card.MoveAbsolute(start.X, start.Y, start.Z);
                ArrivesAt(start.X, start.Y, start.Z);
            }
        }

        [Fact]
        public void ReadBack_OfAChangedAngle_IsNotifiedUnderTheBoundName()
        {
            double before = _Card.ApproachAngle;
            List<string> changed = new List<string>();
            // The handler and the assertion both lock the list, so events raised during Talk2Card
            // are not added while it is read.
            PropertyChangedEventHandler handler = (s, e) => { lock (changed) changed.Add(e.PropertyName); };
            _Card.PropertyChanged += handler;
            try
            {
                // Written straight to the card so that ApproachAngle changes only through the
                // read-back done by Talk2Card.
                _Card.GetConnection().SendLine("ANGLE 33");//Changed on the card: the protractors bind ApproachAngle
                _Card.Talk2Card();
                lock (changed) Assert.Contains("ApproachAngle", changed);
            }
            finally
            {
                _Card.PropertyChanged -= handler;
                _Card.ApproachAngle = before;
            }
        }

        [Fact]
        public void Settings_AreKeptByTheCard()
        {
            double before = _Card.TopSpeed;
            try
            {
                _Card.TopSpeed = 31.5;
                _Card.GetConnection().SendLine("REVM A 1");//Kept by the card alone: read at the start, the settings page writes it back
                _Card.Talk2Card();
                // TopSpeed set from the host survives the read-back while RMA is taken from the
                // card, so one Talk2Card pass keeps both.
                Assert.Equal(31.5, _Card.TopSpeed);
                Assert.True(_Card.RMA);
            }
            finally
            {
                _Card.TopSpeed = before;
                _Card.RMA = false;
            }
        }

        [Fact]
        public void VelocityButtonSpeed_IsReadInTheUnitsItWasSetIn()
        {
            int before = _Card.VelButtonXPFast;
            try
            {
                _Card.SetVFast(15);//The settings page shows VelButtonXPFast and sets it back with SetVFast
                Assert.Equal(15, _Card.VelButtonXPFast);
                // The property reads back the 15 it was set to, while the card holds 1500, its
                // value in hundredths.
                Assert.Equal("1500", _Card.GetConnection().SendLineGetLine("VFAST 0"));//The card keeps hundredths
            }
            finally
            {
                _Card.SetVFast(before);
            }
        }
    }
}
