using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using EvvoMex.Utilities;
using Jalrobex.Interfaces;

namespace Jalrobex.Pyxis.LE
{
    /// <summary>
    /// A Pyxis LE, chosen by its serial number (the connection string) on whichever serial port it is.
    /// </summary>
    [DriverName("Pyxis LE")]
    [Description("Pyxis LE rotator, over serial")]
    [DriverInfo("Pyxis LE rotator driver")]
    [DriverVersion("1.0")]
    public class Rotator : PyxisRotator
    {
        public override PyxisModels Model => PyxisModels.PyxisLE;

        public int StepsPerRev => Resolution;

        public string SerialNumber => Get<string>(Protocol.SerialNumber);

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

        /// <summary>
        /// Where the device puts its mechanical zero, in steps.
        /// </summary>
        public short ZeroOffset
        {
            get => Get<short>(Protocol.ZeroOffset);
            set => Set(Protocol.ZeroOffset, value);
        }

        /// <summary>
        /// Puts the device's settings back to its defaults.
        /// </summary>
        public void Reset() => Query(Protocol.Reset);

        protected override ICommunicationChannel CreateChannel()
        {
            return new SerialCommunicationChannel(Rotators.PortOf(ConnectionString));
        }
    }

    /// <summary>
    /// The Pyxis LEs on this machine's serial ports.
    /// </summary>
    public static class Rotators
    {
        /// <summary>
        /// Serial number of the LE on each port; a port in use by another channel keeps the number it had.
        /// </summary>
        private static readonly Dictionary<string, string> found = new Dictionary<string, string>();

        public static List<string> SerialNumbers
        {
            get
            {
                lock (found)
                {
                    var ports = SerialPort.GetPortNames();
                    foreach (var port in found.Keys.Except(ports).ToList())
                        found.Remove(port);
                    foreach (var port in ports)
                    {
                        var answer = DeviceLink.Probe(port, false, Protocol.Model, Protocol.SerialNumber);
                        if (answer?[0] == PyxisModels.PyxisLE.ToString())
                            found[port] = answer[1];
                        else if (!SerialCommunicationChannel.IsInUse(port))
                            found.Remove(port);
                    }
                    return found.Values.ToList();
                }
            }
        }

        internal static string PortOf(string serialNumber)
        {
            lock (found)
            {
                if (!SerialNumbers.Contains(serialNumber))
                    throw new InvalidConnectionStringException("No Pyxis LE with serial number " + serialNumber + " was found.");
                return found.First(p => p.Value == serialNumber).Key;
            }
        }
    }
}
