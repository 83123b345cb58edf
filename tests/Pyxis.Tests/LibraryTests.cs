/*
 * Unit tests for the shared library types, with no device involved: the keyed list, in-memory and
 * file-backed settings, the settings folder, reading driver attributes, the offset arithmetic of
 * RotatorBase, and the alt-az engine's angle and rate formulas. File and environment-variable
 * tests use fresh temporary folders and restore what they change. Parallel runs are turned off,
 * because one test changes an environment variable for the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AltAzEngine;
using EvvoMex.Utilities;
using Jalrobex.Interfaces;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LibraryTests
{
    [Fact]
    public void KeyedListFindsRemovesAndListsKeysInFirstSeenOrder()
    {
        // The key "a" appears twice, so the list is not a dictionary. GetValue returns the first
        // match and GetKeys lists each key once, in the order first seen.
        var list = new KeyedList<string, int> { new KeyValueSerial<string, int>("a", 1), new KeyValueSerial<string, int>("b", 2), new KeyValueSerial<string, int>("a", 3) };
        Assert.Equal(1, list.GetValue("a"));
        Assert.Equal(new List<string> { "a", "b" }, list.GetKeys());
        // RemoveValue drops only the first "a", which leaves its second value, 3, to be found. A
        // missing key throws in both calls.
        list.RemoveValue("a");
        Assert.Equal(3, list.GetValue("a"));
        Assert.True(list.ContainsKey("b"));
        Assert.Throws<KeyNotFoundException>(() => list.GetValue("c"));
        Assert.Throws<KeyNotFoundException>(() => list.RemoveValue("c"));
    }

    [Fact]
    public void InternalSettingsOverwriteAndAnswerNullForMissingKeys()
    {
        // Setting a key again overwrites its value, and a missing key returns null instead of
        // throwing.
        var settings = new InternalDictionaySettings();
        settings.SetSetting("k", "1");
        settings.SetSetting("k", "2");
        Assert.Equal("2", settings.GetSetting("k"));
        Assert.Null(settings.GetSetting("missing"));
        settings.Clear();
        Assert.Null(settings.GetSetting("k"));
    }

    public class Stored
    {
        /// <summary>
        /// The initialiser sets the default that storage must report when no file exists yet.
        /// </summary>
        public string Text { get; set; } = "default";
        public float Number { get; set; }
    }

    [Fact]
    public void FileSettingsSurviveANewInstanceAndStartAsDefaultsWithoutAFile()
    {
        // The path sits in a folder that does not exist yet. Storage must start from Stored's
        // defaults and create the folder when saving.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "settings.xml");
        var first = new FileSettingsStorage<Stored>(path);
        Assert.Equal("default", first.Settings.Text);
        first.Settings.Text = "kept";
        first.Settings.Number = 12.5f;
        first.Save();
        // A second storage object on the same path must read back the values the first one saved.
        var second = new FileSettingsStorage<Stored>(path);
        Assert.Equal("kept", second.Settings.Text);
        Assert.Equal(12.5f, second.Settings.Number);
    }

    [Fact]
    public void SettingsGoUnderTheUsersFolderEvenBeforeItExists()
    {
        string before = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // The folder is unique and does not exist, and the settings path must still lie under it.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        try
        {
            Assert.StartsWith(folder, SettingsPaths.GetSettingsFilePathRotatorNew(Guid.Empty, 0));
        }
        finally
        {
            // Restoring the earlier value keeps other tests from writing settings into the temp
            // folder. A null value removes the variable again.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", before);
        }
    }

    /// <summary>
    /// The DriverVersion text here is deliberately ignored by the reader, as the assert on the
    /// version below shows.
    /// </summary>
    [DriverName("name"), Description("description"), DriverInfo("info"), DriverVersion("ignored"), FriendlyName("friendly"), DriverGuid("0f8fad5b-d9cb-469f-a165-70867728950e")]
    private class Tagged { }

    [Fact]
    public void AttributeAccessReadsEachTagAndRefusesAClassWithout()
    {
        Assert.Equal("name", AttributeAccess.GetDriverName(typeof(Tagged)));
        Assert.Equal("description", AttributeAccess.GetDescription(typeof(Tagged)));
        Assert.Equal("info", AttributeAccess.GetDriverInfo(typeof(Tagged)));
        Assert.Equal(typeof(AttributeAccess).Assembly.GetName().Version.ToString().Substring(0, 3), AttributeAccess.GetDriverVersion(typeof(Tagged)));
        Assert.Equal("friendly", AttributeAccess.GetFriendlyName(typeof(Tagged)));
        Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), AttributeAccess.GetDriverGuid(typeof(Tagged)));
        foreach (var read in new Func<Type, object>[] { AttributeAccess.GetDriverName, AttributeAccess.GetDescription, AttributeAccess.GetDriverInfo,
            AttributeAccess.GetDriverVersion, AttributeAccess.GetFriendlyName, t => AttributeAccess.GetDriverGuid(t) })
            Assert.Throws<FormatException>(() => read(typeof(LibraryTests)));
    }

    /// <summary>
    /// The smallest RotatorBase needed to test the offset arithmetic: the mechanical position is a
    /// plain field, and a move sets it at once.
    /// </summary>
    private class MechanicalRotator : RotatorBase
    {
        public float Mechanical;
        public override float Offset { get; set; }
        public override float MechanicalPosition => Mechanical;
        public override void MoveMechanical(float position) => Mechanical = position;
    }

    [Fact]
    public void RotatorBaseWrapsPositionAndMovesAndSyncsThroughTheOffset()
    {
        // Position is the mechanical position plus the offset, wrapped into 0–360. With mechanical
        // 10 and offset −30 that is 10 − 30 = −20, which reads as 340.
        var rotator = new MechanicalRotator { Mechanical = 10, Offset = -30 };
        Assert.Equal(340f, rotator.Position);
        rotator.Offset = 30;
        // A move subtracts the offset: 10 − 30 = −20, wrapped to a mechanical 340.
        rotator.MoveAbsolute(10);
        Assert.Equal(340f, rotator.Mechanical);
        // A sync stores the offset as target minus mechanical, unwrapped: 100 − 340 = −240.
        rotator.Sync(100);
        Assert.Equal(-240f, rotator.Offset);
        Assert.Equal(100f, rotator.Position);
    }

    [Fact]
    public void ParallacticAngleOnAKnownPosition()
    {
        // The inputs are latitude 40, azimuth 120 and altitude 30, the same as in AltAzTests. The
        // result is the ParallacticAngle constant used there.
        Assert.Equal(41.563464, AltitudeAzimuthLibrary.FindParallacticAngle(40, 120, 30), 6);
    }

    [Fact]
    public void RotationRateIsSiderealAtTheEquatorsNorthHorizonAndHalfAtSixtyDegrees()
    {
        // 360 / 86164.0989 ≈ 0.004178 degrees per second is the sidereal rate that the library
        // must return for these inputs.
        Assert.Equal(360 / 86164.0989, AltitudeAzimuthLibrary.RotationRate(0, 0, 0), 9);
        Assert.Equal(180 / 86164.0989, AltitudeAzimuthLibrary.RotationRate(60, 0, 0), 9);
        // For this latitude, azimuth and altitude the rate must be zero to nine decimal places.
        Assert.Equal(0, AltitudeAzimuthLibrary.RotationRate(40, 90, 30), 9);
    }
}
