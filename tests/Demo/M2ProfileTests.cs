/*
 * Runs the demo Motion 2 stepper drive tick by tick and checks its motion profile. A move must
 * accelerate, land exactly on its target and stop. A move past a soft limit must halt at that
 * limit and flag it until the drive moves away again.
 */
using System;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Demo_2.Cards.Motion_2;
using Xunit;

namespace TelleBex.Tests.Demo
{
    public class M2ProfileTests
    {
        private static M2StepperDrive NewDrive()
        {
            M2StepperDrive drive = new M2StepperDrive();
            drive.ResetValues();
            return drive;
        }

        /// <summary>
        /// Ticks until the drive stops.
        /// </summary>
        /// <returns>The steps X made each tick</returns>
        private static int[] Run(M2StepperDrive drive)
        {
            // 20000 ticks is the budget; a move still running after that throws and fails the
            // test.
            int[] steps = new int[20000];
            for (int i = 0; i < steps.Length; i++)
            {
                double x = drive.GetCurrentPosition().X;
                drive.Tick();
                // The X change made by this one tick, truncated to whole steps.
                steps[i] = (int)(drive.GetCurrentPosition().X - x);
                if (!drive.IsMoving)
                {
                    // Trimmed so the array length equals the number of ticks the move took.
                    Array.Resize(ref steps, i + 1);
                    return steps;
                }
            }
            throw new TimeoutException("still moving");
        }

        [Fact]
        public void MoveSpeedsUpGraduallyReachesItsTargetAndStops()
        {
            M2StepperDrive drive = NewDrive();
            drive.MoveToXYZ(1000, 2000, -3000);
            int[] steps = Run(drive);

            Assert.True(drive.GetCurrentPosition() == new Position { X = 1000, Y = 2000, Z = -3000 });
            Assert.True(steps[0] < steps[3] && steps[3] < steps[10]);//The acceleration ramps up
            // One more tick after stopping must not move X.
            drive.Tick();
            Assert.False(drive.IsMoving);
            Assert.Equal(1000, drive.GetCurrentPosition().X);
        }

        [Fact]
        public void MovePastASoftLimitStopsAtTheLimit()
        {
            M2StepperDrive drive = NewDrive();
            drive.Highl = 40000;//Of 65535: 1220721 steps of the 2000000 travel, 220721 past the start
            drive.MoveToXYZ(500000, 0, 0);
            Run(drive);

            // 1220721 minus 220721 means positions are counted from a start one million steps into
            // the travel.
            Assert.Equal(220721, drive.GetCurrentPosition().X);
            Assert.Equal(0x02, drive.LimitsToSend());//X at its high limit

            drive.MoveToXYZ(0, 0, 0);//Away from the limit
            Run(drive);
            Assert.Equal(0, drive.GetCurrentPosition().X);
            Assert.Equal(0, drive.LimitsToSend());
        }
    }
}
