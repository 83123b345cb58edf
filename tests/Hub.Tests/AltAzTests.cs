using System;
using System.Globalization;
using System.Threading;
using ASCOM.CalsaTec;
using ASCOM.Utilities;
using Pyxis.DeviceManager;
using Xunit;

public class AltAzTests
{
    private const float Step = 360f / 4096;
    private const double ParallacticAngle = 41.56346;

    /// <summary>
    /// Points the simulated telescope, as a user does in its profile.
    /// </summary>
    private static void PointTelescope(double altitude, double azimuth, double latitude, bool slewing)
    {
        using (var profile = new Profile { DeviceType = "Telescope" })
        {
            profile.WriteValue("ASCOM.Simulator.Telescope", "Altitude", altitude.ToString(CultureInfo.InvariantCulture));
            profile.WriteValue("ASCOM.Simulator.Telescope", "Azimuth", azimuth.ToString(CultureInfo.InvariantCulture));
            profile.WriteValue("ASCOM.Simulator.Telescope", "SiteLatitude", latitude.ToString(CultureInfo.InvariantCulture));
            profile.WriteValue("ASCOM.Simulator.Telescope", "Slewing", slewing.ToString());
        }
    }

    [Fact]
    public void AltAzModeTurnsTheRotatorAgainstTheParallacticAngleUntilItIsTurnedOff()
    {
        using (new Simulator("--model G3 --tcp --rate 120"))
        {
            PointTelescope(30, 120, 40, false);
            SharedResources.ReverseDerotation(0, false);
            SharedResources.CorrectForSlews(0, true);
            var rotator = HubTests.ConnectG3();
            var device = PyxisManager.GetRotator(0);
            try
            {
                SharedResources.AltAzMode(0, true);
                rotator.MoveAbsolute(100);
                HubTests.WaitWhile(() => rotator.IsMoving);
                Assert.Equal(ParallacticAngle, SharedResources.AltAzCores(0).ParallacticAngle, 3);
                Assert.InRange(device.Position, 100 - ParallacticAngle - Step, 100 - ParallacticAngle + Step);
                Assert.InRange(rotator.Position, 100 - Step, 100 + Step);

                // At a hub start the engine comes back with the stored settings, here reversed.
                SharedResources.ReverseDerotation(0, true);
                SharedResources.DisposeAll();
                SharedResources.ActiveAltAzCores.Clear();
                SharedResources.InitAltAz();
                rotator.MoveAbsolute(100);
                HubTests.WaitWhile(() => rotator.IsMoving);
                Assert.InRange(device.Position, 100 + ParallacticAngle - Step, 100 + ParallacticAngle + Step);

                SharedResources.AltAzMode(0, false);
                float stopped = device.Position;
                PointTelescope(50, 150, 40, false);
                Thread.Sleep(1000);
                Assert.False(device.IsMoving);
                Assert.Equal(stopped, device.Position, 3);
                Assert.Equal(stopped, rotator.Position, 3);
            }
            finally
            {
                SharedResources.AltAzMode(0, false);
                rotator.Connected = false;
            }
        }
    }

    [Fact]
    public void WithoutSlewCorrectionASlewShiftsTheTargetInsteadOfTurningTheRotator()
    {
        using (new Simulator("--model G3 --tcp --rate 120"))
        {
            PointTelescope(30, 120, 40, true);
            SharedResources.ReverseDerotation(0, false);
            SharedResources.CorrectForSlews(0, false);
            var rotator = HubTests.ConnectG3();
            try
            {
                SharedResources.AltAzMode(0, true);
                rotator.MoveAbsolute(150);
                Thread.Sleep(1000);
                Assert.Equal(0, PyxisManager.GetRotator(0).Position, 3);
                Assert.InRange(rotator.TargetPosition, ParallacticAngle - Step, ParallacticAngle + Step);
            }
            finally
            {
                SharedResources.AltAzMode(0, false);
                SharedResources.CorrectForSlews(0, true);
                rotator.Connected = false;
            }
        }
    }
}
