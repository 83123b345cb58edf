/*
 * Describes the third-generation rotator on top of PyxisRotator. It adds backlash compensation,
 * home-on-start and LED brightness as values read and written through the base's Get and Set, and
 * Reset as a plain protocol request. The channel depends on the connection mode: Ethernet opens
 * TCP to the host named by the connection string on Protocol.TcpPort, and any other mode opens the
 * connection string as a serial port.
 */
using EvvoMex.Utilities;
using Jalrobex.Interfaces;

namespace Jalrobex.Pyxis.G3
{
    [DriverName("Pyxis G3")]
    [Description("Pyxis third-generation rotator, over Ethernet or serial")]
    [DriverInfo("Pyxis G3 rotator driver")]
    [DriverVersion("1.0")]
    public class Rotator : PyxisRotator
    {
        public override PyxisModels Model => PyxisModels.PyxisG3;

        public bool BacklashEnabled
        {
            get => Get<bool>(Protocol.BacklashEnabled);
            set => Set(Protocol.BacklashEnabled, value);
        }

        public short BacklashSteps
        {
            get => Get<short>(Protocol.BacklashSteps);
            set => Set(Protocol.BacklashSteps, value);
        }

        public bool HomeOnStart
        {
            get => Get<bool>(Protocol.HomeOnStart);
            set => Set(Protocol.HomeOnStart, value);
        }

        public int LEDBrightness
        {
            get => Get<int>(Protocol.LEDBrightness);
            set => Set(Protocol.LEDBrightness, value);
        }

        /// <summary>
        /// Puts the device's settings back to its defaults.
        /// </summary>
        public void Reset() => Query(Protocol.Reset);

        protected override ICommunicationChannel CreateChannel()
        {
            if (ConnectionMode == ConnectionTypes.Ethernet)
                return new TcpCommunicationChannel(new TcpDeviceEndpoint(ConnectionString, Protocol.TcpPort));
            return new SerialCommunicationChannel(ConnectionString);
        }
    }
}
