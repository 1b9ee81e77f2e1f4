/*
 * Runs the laser through the DCU against the laser.py script. One test checks that the readings
 * the script reports appear on the item's properties. The other checks that the return codes of
 * TurnOn, APM and TurnOff follow the laser's state, and checks the commands the script logs.
 */
using System.Linq;
using LidarWare.Tools;
using Xunit;

namespace VELNONIA.OzDCU.Tests
{
    public class QSmartLaserTests
    {
        [Fact]
        public void Polling_fills_the_laser_readings()
        {
            using (new StandIn("laser.py", "--water 21.5 --crystal 33.25 --sshot 123456 --ushot 789 --pd4w 512"))
            {
                ALaser laser = new DCU().Laser;
                laser.Enable();
                try
                {
                    // The readings are checked only after the item reports Running, meaning at
                    // least one poll has filled them.
                    Assert.True(PtyDevice.Until(() => laser.Statu == ItemStatu.Running));
                    Assert.Equal(21.5f, laser.WaterTemperature);
                    Assert.Equal(33.25f, laser.CrystalTemperature);
                    Assert.Equal(123456ul, laser.TotalShotCount);
                    Assert.Equal(789ul, laser.UserShotCount);
                    Assert.Equal(512, laser.MeasuredEnergy);
                    Assert.Equal(0, laser.LaserState);
                }
                finally
                {
                    laser.Disable();
                }
            }
        }

        [Fact]
        public void TurnOn_APM_and_TurnOff_follow_the_laser_state()
        {
            using (StandIn standIn = new StandIn("laser.py", "--apm-seconds 2"))
            {
                QSmartLaser laser = (QSmartLaser)new DCU().Laser;
                laser.Enable();
                try
                {
                    Assert.True(PtyDevice.Until(() => laser.Statu == ItemStatu.Running));
                    // An APM request before the laser is turned on returns 510.
                    Assert.Equal(510, laser.DoAPMProcess());

                    Assert.Equal(0, laser.TurnOnLaser());
                    // The laser reports state 7 once it runs.
                    Assert.True(PtyDevice.Until(() => laser.LaserState == 7));
                    Assert.Equal(505, laser.TurnOnLaser()); // RUN answers ERROR once the laser runs

                    Assert.True(PtyDevice.Until(() => laser.APMState == 0));
                    // Once APMState is 0, one request is accepted; an immediate second request
                    // returns 509.
                    Assert.Equal(0, laser.DoAPMProcess());
                    Assert.Equal(509, laser.DoAPMProcess());
                    // The script must log an "APM 10" command within 15 s; it was started with
                    // --apm-seconds 2.
                    Assert.True(PtyDevice.Until(() => standIn.Lines.Any(l => l.StartsWith("APM 10")), 15000));

                    Assert.Equal(0, laser.TurnOffLaser());
                    Assert.True(PtyDevice.Until(() => laser.LaserState == 0));
                    // Turning off must have sent "QSW 0" to the laser.
                    Assert.Contains(standIn.Lines, l => l.StartsWith("QSW 0"));
                }
                finally
                {
                    laser.Disable();
                }
            }
        }
    }
}
