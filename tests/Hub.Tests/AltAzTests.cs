/*
 * Runs the hub's alt-az derotation end to end against a simulated G3 that is reached over TCP on
 * instance 0. Each test first sets where the simulated telescope points, whether derotation is
 * reversed and whether slews are corrected. It then connects a driver object, switches alt-az mode
 * on and moves the rotator to 100. It compares what the driver object reports with what the
 * physical device under it does. Every test turns alt-az mode off and disconnects in a finally
 * block, so the next test starts from a resting device.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ASCOM.CalsaTec;
using ASCOM.CalsaTec.Instance;
using ASCOM.Utilities;
using Jalrobex.Interfaces;
using Pyxis.DeviceManager;
using Xunit;

public class AltAzTests
{
    /// <summary>
    /// One motor step in degrees, 360 / 4096 ≈ 0.0879, used as the tolerance for every position
    /// check.
    /// </summary>
    private const float Step = 360f / 4096;
    /// <summary>
    /// The angle the engine is expected to compute for altitude 30, azimuth 120 and latitude 40.
    /// LibraryTests checks the same value directly against the library.
    /// </summary>
    private const double ParallacticAngle = 41.56346;

    /// <summary>
    /// Points the simulated telescope, as a user does in its profile.
    /// </summary>
    private static void PointTelescope(double altitude, double azimuth, double latitude, bool slewing)
    {
        // The values are written as invariant-culture strings so that a decimal comma in the
        // machine's culture cannot change what the simulator reads back.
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
        // The simulator lives only inside this using block, so every device call must come before
        // it is disposed.
        using (new Simulator("--model G3 --tcp --rate 120"))
        {
            PointTelescope(30, 120, 40, false);
            SharedResources.ReverseDerotation(0, false);
            SharedResources.CorrectForSlews(0, true);
            // Two views of the same rotator: `rotator` is the driver object a client sees, and
            // `device` is the hardware object under it that actually turns.
            var rotator = HubTests.ConnectG3();
            var device = PyxisManager.GetRotator(0);
            try
            {
                SharedResources.AltAzMode(0, true);
                rotator.MoveAbsolute(100);
                HubTests.WaitWhile(() => rotator.IsMoving);
                // The engine's angle for this pointing is 41.56346, compared to three decimal
                // places.
                Assert.Equal(ParallacticAngle, SharedResources.AltAzCores(0).ParallacticAngle, 3);
                // Derotation turns the device against the angle: the request of 100 puts it at
                // about 100 − 41.563 = 58.437, give or take one step.
                Assert.InRange(device.Position, 100 - ParallacticAngle - Step, 100 - ParallacticAngle + Step);
                // The driver object still reports the requested 100, so the derotation stays
                // hidden from the client.
                Assert.InRange(rotator.Position, 100 - Step, 100 + Step);

                // At a hub start the engine comes back with the stored settings, here reversed.
                SharedResources.ReverseDerotation(0, true);
                // Disposing everything, clearing the active engines and initialising again stands
                // in for a fresh hub start. The engine must rebuild itself from the stored
                // settings, including the reversal just saved.
                SharedResources.DisposeAll();
                SharedResources.ActiveAltAzCores.Clear();
                SharedResources.InitAltAz();
                rotator.MoveAbsolute(100);
                HubTests.WaitWhile(() => rotator.IsMoving);
                // Reversed, the same request of 100 lands at about 100 + 41.563 = 141.563.
                Assert.InRange(device.Position, 100 + ParallacticAngle - Step, 100 + ParallacticAngle + Step);

                // Once alt-az mode is off, repointing the telescope to altitude 50 and azimuth 150
                // must not move anything for a full second. The device and the driver object both
                // stay where they stopped.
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
                // Turning the mode off here as well keeps a failed assert from leaving derotation
                // running into the next test.
                SharedResources.AltAzMode(0, false);
                rotator.Connected = false;
            }
        }
    }

    /// <summary>
    /// Gives this process a local time zone of the given offset from UTC, as a TZif file; null gives the machine's back.
    /// </summary>
    private static void SetLocalOffset(TimeSpan? offset)
    {
        // A null zone makes the later SetEnvironmentVariable call remove TZ, which gives back the
        // machine's own zone.
        string zone = null;
        if (offset != null)
        {
            // A fresh temp file is used for each call, so the second offset in a test never
            // overwrites the file the runtime already read.
            zone = Path.GetTempFileName();
            // The header with no transitions and one local time type, that type, and its name.
            File.WriteAllBytes(zone, Encoding.ASCII.GetBytes("TZif").Concat(new byte[16])
                .Concat(new[] { 0, 0, 0, 0, 1, 4, (int)offset.Value.TotalSeconds }.SelectMany(n => BitConverter.GetBytes(n).Reverse()))
                .Concat(new byte[] { 0, 0 }).Concat(Encoding.ASCII.GetBytes("TST\0")).ToArray());
        }
        // ClearCachedData is needed because TimeZoneInfo.Local is cached. Without it the new TZ
        // would not be seen until the process restarted.
        Environment.SetEnvironmentVariable("TZ", zone);
        TimeZoneInfo.ClearCachedData();
    }

    [Fact]
    public void DerotationStartsWhenTheRotatorConnectsAfterLocalMidnight()
    {
        using (new Simulator("--model G3 --tcp --rate 120"))
        {
            PointTelescope(30, 120, 40, false);
            SharedResources.ReverseDerotation(0, false);
            SharedResources.CorrectForSlews(0, true);
            // The connection is configured here but not opened, so alt-az mode is switched on
            // before any rotator is connected.
            PyxisManager.UpdateRotatorTypeAndConnection(0, ConnectionTypes.Ethernet, "127.0.0.1");
            // Local time 23:59 and some seconds, then two minutes on: 00:01.
            int offset = (int)(TimeSpan.FromDays(1) - DateTime.UtcNow.TimeOfDay).TotalMinutes;
            // This folds the offset into ±12 hours. For example, at 10:30:20 UTC the minutes to
            // midnight are 809 (truncated). That becomes 809 − 1440 = −631, giving a local time of
            // 23:59:20.
            offset = offset > 720 ? offset - 1440 : offset;
            // The truncation toward zero above is what keeps local time just before midnight
            // instead of just after it.
            SetLocalOffset(TimeSpan.FromMinutes(offset));
            Rotator rotator = null;
            try
            {
                SharedResources.AltAzMode(0, true);
                // The pause lets the engine start while local time is still before midnight. The
                // offset is then moved two minutes on, to 00:01 and some seconds.
                Thread.Sleep(500);
                SetLocalOffset(TimeSpan.FromMinutes(offset + 2));
                rotator = HubTests.ConnectG3();
                rotator.MoveAbsolute(100);
                HubTests.WaitWhile(() => rotator.IsMoving);
                // Derotation must have started even though the rotator connected only after local
                // midnight. The device sits at about 58.437, as in the first test.
                Assert.InRange(PyxisManager.GetRotator(0).Position, 100 - ParallacticAngle - Step, 100 - ParallacticAngle + Step);
            }
            finally
            {
                // Restoring the machine's zone first keeps a wrong local time from leaking into
                // later tests if an assert fails.
                SetLocalOffset(null);
                SharedResources.AltAzMode(0, false);
                if (rotator != null)
                    rotator.Connected = false;
            }
        }
    }

    [Fact]
    public void ThePWI4FieldAngleIsReversedAsTheComputedOneIs()
    {
        using (new Simulator("--model G3 --tcp --rate 120"))
        {
            using (var profile = new Profile { DeviceType = "Telescope" })
            {
                // The mount reports a field angle of 20 and a rate of 0, so the angle stays fixed
                // during the test.
                profile.WriteValue("ASCOM.PWI4.Telescope", "mount.field_angle_degs", "20");
                profile.WriteValue("ASCOM.PWI4.Telescope", "mount.field_angle_rate_degs_per_sec", "0");
            }
            SharedResources.TelescopeProgID(0, "ASCOM.PWI4.Telescope");
            // ChangeTelescope makes the engine pick up the ProgID just written, and UsePW4Data
            // then reads the mount's field angle instead of computing the angle.
            SharedResources.ChangeTelescope(0);
            SharedResources.UsePW4Data(0, true);
            SharedResources.ReverseDerotation(0, true);
            SharedResources.CorrectForSlews(0, true);
            var rotator = HubTests.ConnectG3();
            try
            {
                SharedResources.AltAzMode(0, true);
                rotator.MoveAbsolute(100);
                HubTests.WaitWhile(() => rotator.IsMoving);
                // The mount's field angle of 20 is -20 to the engine, reversed 20 as the rotation rate's sign is.
                Assert.Equal(20, SharedResources.AltAzCores(0).ParallacticAngle, 3);
                // Reversed derotation with an angle of 20 puts the device at 100 − 20 = 80.
                Assert.InRange(PyxisManager.GetRotator(0).Position, 80 - Step, 80 + Step);
            }
            finally
            {
                SharedResources.AltAzMode(0, false);
                SharedResources.UsePW4Data(0, false);
                // The simulated telescope is switched back in, so the other tests point through
                // its profile again.
                SharedResources.TelescopeProgID(0, "ASCOM.Simulator.Telescope");
                SharedResources.ChangeTelescope(0);
                rotator.Connected = false;
            }
        }
    }

    [Fact]
    public void WithoutSlewCorrectionASlewShiftsTheTargetInsteadOfTurningTheRotator()
    {
        using (new Simulator("--model G3 --tcp --rate 120"))
        {
            // The telescope is marked as slewing, and slew correction is turned off below.
            PointTelescope(30, 120, 40, true);
            SharedResources.ReverseDerotation(0, false);
            SharedResources.CorrectForSlews(0, false);
            var rotator = HubTests.ConnectG3();
            try
            {
                SharedResources.AltAzMode(0, true);
                rotator.MoveAbsolute(150);
                Thread.Sleep(1000);
                // During the slew the device itself stays at 0 for a full second. The request of
                // 150 is not carried out.
                Assert.Equal(0, PyxisManager.GetRotator(0).Position, 3);
                // Instead, the driver object's target reads the parallactic angle, about 41.563.
                Assert.InRange(rotator.TargetPosition, ParallacticAngle - Step, ParallacticAngle + Step);
            }
            finally
            {
                SharedResources.AltAzMode(0, false);
                // Slew correction is set back on because the other tests rely on it being on.
                SharedResources.CorrectForSlews(0, true);
                rotator.Connected = false;
            }
        }
    }
}
