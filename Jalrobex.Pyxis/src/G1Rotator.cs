/*
 * Describes the first-generation rotator on top of PyxisRotator. It adds the device type, whether
 * home-on-start can be set, the slew rate, the step time and home-on-start. Each is read or
 * written through the base's Get and Set with a Protocol key, and the device is always reached
 * over a serial channel opened on the connection string.
 */
using System;
using EvvoMex.Utilities;
using Jalrobex.Interfaces;

namespace Jalrobex.Pyxis.G1
{
    public enum DeviceTypes { PYXISG1_2INCH, PYXISG1_3INCH }

    [DriverName("Pyxis G1")]
    [Description("Pyxis first-generation rotator, 2 or 3 inch, over serial")]
    [DriverInfo("Pyxis G1 rotator driver")]
    [DriverVersion("1.0")]
    public class Rotator : PyxisRotator
    {
        public override PyxisModels Model => PyxisModels.PyxisG1;

        /// <summary>
        /// Enum.Parse throws for any text that is not exactly one of the two DeviceTypes names.
        /// </summary>
        public DeviceTypes DeviceType => (DeviceTypes)Enum.Parse(typeof(DeviceTypes), Get<string>(Protocol.DeviceType));

        public bool CanSetHomeOnStart => Get<bool>(Protocol.CanSetHomeOnStart);

        /// <summary>
        /// Degrees per second.
        /// </summary>
        public int SlewRate => Get<int>(Protocol.SlewRate);

        /// <summary>
        /// Milliseconds per motor step.
        /// </summary>
        public int StepTime
        {
            get => Get<int>(Protocol.StepTime);
            set => Set(Protocol.StepTime, value);
        }

        public bool HomeOnStart
        {
            get => Get<bool>(Protocol.HomeOnStart);
            set => Set(Protocol.HomeOnStart, value);
        }

        protected override ICommunicationChannel CreateChannel()
        {
            return new SerialCommunicationChannel(ConnectionString);
        }
    }
}
