// Stand-in for the rotator hardware: the state of one simulated Pyxis G1, G3 or LE and its answers to the
// drivers' line protocol (Jalrobex.Pyxis.Protocol). It turns at its slew rate, homes, parks, and keeps its
// settings while the program runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using Jalrobex.Pyxis;

namespace RotatorSimulator
{
    public class SimulatedRotator
    {
        private readonly object gate = new object();
        private readonly Dictionary<string, string> facts = new Dictionary<string, string>();
        private readonly Dictionary<string, string> defaults = new Dictionary<string, string>();
        private Dictionary<string, string> settings;
        private readonly double rate;
        private double motor, motorTarget;
        private bool homed, homing;
        private DateTime lastUpdate = DateTime.UtcNow;

        public SimulatedRotator(string model, string serialNumber, double rate)
        {
            this.rate = rate;
            facts[Protocol.Model] = "Pyxis" + model;
            facts[Protocol.FirmwareVersion] = model + "-2.1.0";
            facts[Protocol.SlewRate] = rate.ToString(CultureInfo.InvariantCulture);
            defaults[Protocol.Reverse] = "False";
            defaults[Protocol.ParkPosition] = "0";
            switch (model)
            {
                case "G1":
                    facts[Protocol.Resolution] = "1200";
                    facts[Protocol.DeviceType] = "PYXISG1_2INCH";
                    facts[Protocol.CanSetHomeOnStart] = "True";
                    defaults[Protocol.HomeOnStart] = "True";
                    defaults[Protocol.StepTime] = "6";
                    break;
                case "G3":
                    facts[Protocol.Resolution] = "4096";
                    defaults[Protocol.HomeOnStart] = "True";
                    defaults[Protocol.BacklashEnabled] = "False";
                    defaults[Protocol.BacklashSteps] = "0";
                    defaults[Protocol.LEDBrightness] = "50";
                    break;
                case "LE":
                    facts[Protocol.Resolution] = "5760";
                    facts[Protocol.SerialNumber] = serialNumber;
                    defaults[Protocol.BacklashEnabled] = "False";
                    defaults[Protocol.BacklashSteps] = "0";
                    defaults[Protocol.ZeroOffset] = "0";
                    break;
                default:
                    throw new ArgumentException("Unknown model " + model + "; G1, G3 or LE.");
            }
            settings = new Dictionary<string, string>(defaults);
            // A device without the Home On Start setting always homes when it starts.
            if (!settings.TryGetValue(Protocol.HomeOnStart, out var homeOnStart) || homeOnStart == "True")
                homing = true;
        }

        public string Model => facts[Protocol.Model];

        private static double Wrap(double degrees) => (degrees % 360 + 360) % 360;

        private double Number(string key) => double.Parse(settings[key], CultureInfo.InvariantCulture);

        /// <summary>
        /// Degrees the device reports for a motor angle: turned round when reversed, shifted by the zero offset.
        /// </summary>
        private double Reported(double motorAngle)
        {
            double zero = settings.ContainsKey(Protocol.ZeroOffset) ? Number(Protocol.ZeroOffset) * 360 / double.Parse(facts[Protocol.Resolution]) : 0;
            return Wrap((settings[Protocol.Reverse] == "True" ? -motorAngle : motorAngle) + zero);
        }

        private void MoveTo(double position)
        {
            double reported = Reported(0);
            motorTarget = Wrap(settings[Protocol.Reverse] == "True" ? reported - position : position - reported);
        }

        private void StartHoming()
        {
            homing = true;
            motorTarget = 0;
        }

        /// <summary>
        /// Turns the motor toward its target for the time since the last update.
        /// </summary>
        private void Advance()
        {
            var now = DateTime.UtcNow;
            double step = rate * (now - lastUpdate).TotalSeconds;
            lastUpdate = now;
            motor = Math.Abs(motorTarget - motor) <= step ? motorTarget : motor + Math.Sign(motorTarget - motor) * step;
            if (homing && motor == 0)
            {
                homing = false;
                homed = true;
            }
        }

        private string Value(string key)
        {
            switch (key)
            {
                case Protocol.Position: return Reported(motor).ToString(CultureInfo.InvariantCulture);
                case Protocol.Target: return Reported(motorTarget).ToString(CultureInfo.InvariantCulture);
                case Protocol.Moving: return (motor != motorTarget).ToString();
                case Protocol.Homed: return homed.ToString();
                case Protocol.Homing: return homing.ToString();
            }
            if (settings.TryGetValue(key, out var value) || facts.TryGetValue(key, out value))
                return value;
            throw new ArgumentException("unknown key " + key);
        }

        /// <summary>
        /// The reply lines to one request line.
        /// </summary>
        public string Answer(string request)
        {
            lock (gate)
            {
                try
                {
                    Advance();
                    int space = request.IndexOf(' ');
                    string verb = space < 0 ? request : request.Substring(0, space);
                    string argument = space < 0 ? "" : request.Substring(space + 1);
                    string reply = "";
                    switch (verb)
                    {
                        case Protocol.Get:
                            reply = argument + ": " + Value(argument) + "\n";
                            break;
                        case Protocol.Set:
                            int colon = argument.IndexOf(": ");
                            string key = colon < 0 ? argument : argument.Substring(0, colon);
                            if (colon < 0 || !settings.ContainsKey(key))
                                throw new ArgumentException(key + " cannot be set");
                            settings[key] = argument.Substring(colon + 2);
                            if (key == Protocol.Reverse)
                                StartHoming();
                            reply = key + ": " + settings[key] + "\n";
                            break;
                        case Protocol.Move:
                            MoveTo(double.Parse(argument, CultureInfo.InvariantCulture));
                            break;
                        case Protocol.Park:
                            MoveTo(Number(Protocol.ParkPosition));
                            break;
                        case Protocol.Home:
                            StartHoming();
                            break;
                        case Protocol.Halt:
                            motorTarget = motor;
                            homing = false;
                            break;
                        case Protocol.Reset:
                            settings = new Dictionary<string, string>(defaults);
                            break;
                        default:
                            throw new ArgumentException("unknown request " + verb);
                    }
                    return reply + Protocol.Ok + "\n";
                }
                catch (Exception e)
                {
                    return Protocol.Error + ": " + e.Message + "\n";
                }
            }
        }
    }
}
