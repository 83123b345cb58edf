// Stand-in for ASCOM.DriverAccess.Telescope: a plain simulated alt-az mount, not a driver for a real one.
// It points where the profile store says (device type "Telescope", under its ProgID): Altitude, Azimuth,
// SiteLatitude and Slewing; CommandString answers the PWI4 field-angle commands (mount.field_angle_degs,
// mount.field_angle_rate_degs_per_sec) from values of the same names.
using System.Globalization;
using ASCOM.DeviceInterface;
using ASCOM.Utilities;

namespace ASCOM.DriverAccess
{
    public class Telescope : ITelescopeV3
    {
        private readonly string progId;

        public Telescope(string progId)
        {
            this.progId = progId;
        }

        private string Value(string name, string defaultValue)
        {
            using (var profile = new Profile { DeviceType = "Telescope" })
                return profile.GetValue(progId, name, "", defaultValue);
        }

        private double Number(string name) => double.Parse(Value(name, "0"), CultureInfo.InvariantCulture);

        public bool Connected { get; set; }
        public double Altitude => Number(nameof(Altitude));
        public double Azimuth => Number(nameof(Azimuth));
        public double SiteLatitude => Number(nameof(SiteLatitude));
        public bool Slewing => bool.Parse(Value(nameof(Slewing), "False"));
        public string CommandString(string command, bool raw) => Value(command, "0");
    }
}
