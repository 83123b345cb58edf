using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Jalrobex.Pyxis
{
    /// <summary>
    /// The line protocol the Pyxis rotators speak, over TCP and serial alike. A request is one line:
    /// "GET Key", "SET Key: Value", "MOVE degrees", "HALT", "HOME", "PARK" or "RESET". The device answers
    /// with "Key: Value" lines and then "OK", or with one line "ERROR: reason". Numbers use '.' as the
    /// decimal point, flags are True or False, and positions are mechanical degrees, 0 to 360.
    /// A G3 answers the UDP request DiscoveryRequest on DiscoveryPort with "Model: PyxisG3".
    /// </summary>
    public static class Protocol
    {
        public const int TcpPort = 9750;
        public const int DiscoveryPort = 9751;
        public const int ReplyTimeout = 1000;
        public const string DiscoveryRequest = "PYXIS DISCOVER";

        public const string Get = "GET";
        public const string Set = "SET";
        public const string Move = "MOVE";
        public const string Halt = "HALT";
        public const string Home = "HOME";
        public const string Park = "PARK";
        public const string Reset = "RESET";
        public const string Ok = "OK";
        public const string Error = "ERROR";

        public const string Model = "Model";
        public const string FirmwareVersion = "Firmware Version";
        public const string SerialNumber = "Serial Number";
        public const string DeviceType = "Device Type";
        public const string Resolution = "Resolution";
        public const string Position = "Position";
        public const string Target = "Target";
        public const string Moving = "Moving";
        public const string Homed = "Homed";
        public const string Homing = "Homing";
        public const string Reverse = "Reverse";
        public const string ParkPosition = "Park Position";
        public const string HomeOnStart = "Home On Start";
        public const string CanSetHomeOnStart = "Can Set Home On Start";
        public const string BacklashEnabled = "Backlash Enabled";
        public const string BacklashSteps = "Backlash Steps";
        public const string LEDBrightness = "LED Brightness";
        public const string SlewRate = "Slew Rate";
        public const string StepTime = "Step Time";
        public const string ZeroOffset = "Zero Offset";
    }

    /// <summary>
    /// An open channel to one device: sends a request and gathers the reply lines up to OK.
    /// </summary>
    internal sealed class DeviceLink : IDisposable
    {
        private readonly ICommunicationChannel channel;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        internal DeviceLink(ICommunicationChannel channel)
        {
            this.channel = channel;
            channel.DataReceived += (sender, e) => { foreach (var line in e.Lines) lines.Add(line); };
            try
            {
                channel.Open();
            }
            catch
            {
                channel.Dispose();
                throw;
            }
        }

        internal bool IsOpen => channel.IsOpen;

        internal Dictionary<string, string> Query(string request)
        {
            lock (lines)
            {
                while (lines.TryTake(out _)) { }
                channel.Send(request + "\n");
                var reply = new Dictionary<string, string>();
                while (lines.TryTake(out var line, Protocol.ReplyTimeout))
                {
                    if (line == Protocol.Ok)
                        return reply;
                    if (line.StartsWith(Protocol.Error))
                        throw new InvalidOperationException(line);
                    int colon = line.IndexOf(": ");
                    if (colon > 0)
                        reply[line.Substring(0, colon)] = line.Substring(colon + 2);
                }
                throw new TimeoutException("No answer to \"" + request + "\" from " + channel);
            }
        }

        internal string Get(string key) => Query(Protocol.Get + " " + key)[key];

        /// <summary>
        /// The values of the given keys from the device on a serial port, or null when none answers there.
        /// </summary>
        internal static string[] Probe(string portName, bool waitForPort, params string[] keys)
        {
            try
            {
                using (var link = new DeviceLink(new SerialCommunicationChannel(portName, waitForPort)))
                    return keys.Select(link.Get).ToArray();
            }
            catch (Exception)
            {
                // A missing, busy or silent port and a device without these keys all mean: no answer.
                return null;
            }
        }

        public void Dispose()
        {
            channel.Dispose();
        }
    }
}
