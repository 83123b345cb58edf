/*
 * Shared base for the Pyxis rotator drivers: it opens a DeviceLink over a channel the subclass
 * creates, and keeps that link only after the device's model reply matches Model. Every request
 * then goes through Query, which Get and Set wrap for single-key reads and writes. Offset is held
 * here and reported through OffsetChanged, never sent to the device. TargetPosition adds Offset to
 * the device's target, while moves are sent in mechanical degrees. SetConnection must run before
 * connecting, because connecting with an empty ConnectionString throws; Action, the Command
 * methods and SetupDialog throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using EvvoMex.Utilities;
using Jalrobex.Interfaces;

namespace Jalrobex.Pyxis
{
    /// <summary>
    /// What the G1, G3 and LE drivers share: connection, motion, homing and parking over the line protocol,
    /// and the sync offset. All three keep their instance settings under this one driver GUID.
    /// </summary>
    [DriverGuid("6c3a4f1e-2b7d-4e55-9a61-0f8e5d2c7b91")]
    public abstract class PyxisRotator : RotatorBase, IPyxis
    {
        /// <summary>
        /// Null while disconnected, and assigned only after the model check passes, so Query never
        /// uses an unchecked link.
        /// </summary>
        private DeviceLink link;
        private float offset;

        /// <summary>
        /// Told each new offset, so the device manager can keep it.
        /// </summary>
        internal Action<float> OffsetChanged;

        public abstract PyxisModels Model { get; }
        public ConnectionTypes ConnectionMode { get; private set; }
        public string ConnectionString { get; private set; }
        public Guid InstanceUUID { get; } = Guid.NewGuid();

        public void SetConnection(ConnectionTypes connectionMode, string connectionString)
        {
            // Dropping the link first means a device opened under the old settings is not left in
            // use.
            Connected = false;
            ConnectionMode = connectionMode;
            ConnectionString = connectionString;
        }

        /// <summary>
        /// A channel, not yet open, to the device that ConnectionMode and ConnectionString name.
        /// </summary>
        protected abstract ICommunicationChannel CreateChannel();

        public bool Connected
        {
            // A link that is no longer open counts as disconnected although the field still holds
            // it; the setter disposes it before reconnecting.
            get => link?.IsOpen == true;
            set
            {
                // Asking for true while connected does nothing; any other assignment, including
                // true on a dead link, drops the old link first.
                if (value && Connected)
                    return;
                link?.Dispose();
                link = null;
                if (!value)
                    return;
                if (string.IsNullOrEmpty(ConnectionString))
                    throw new InvalidConnectionStringException("No port, address or serial number has been chosen.");
                var newLink = new DeviceLink(CreateChannel());
                try
                {
                    // On any failure here, including a model mismatch, the new link is disposed
                    // and link stays null.
                    string model = newLink.Get(Protocol.Model);
                    if (model != Model.ToString())
                        throw new InvalidOperationException("The device on " + ConnectionString + " is a " + model + ", not a " + Model + ".");
                }
                catch
                {
                    newLink.Dispose();
                    throw;
                }
                link = newLink;
            }
        }

        protected Dictionary<string, string> Query(string request)
        {
            // Read once into a local, so a disconnect on another thread that nulls the field
            // between the check and the call cannot cause a null dereference.
            var current = link;
            if (current?.IsOpen != true)
                throw new NotConnectedException("The rotator is not connected.");
            return current.Query(request);
        }

        protected T Get<T>(string key)
        {
            // The value is parsed with invariant culture, so "12.5" reads as 12.5 under any
            // locale; a reply without the key throws KeyNotFoundException.
            return (T)Convert.ChangeType(Query(Protocol.Get + " " + key)[key], typeof(T), CultureInfo.InvariantCulture);
        }

        protected void Set(string key, object value)
        {
            // The request is the Set verb, the key, ": " and the value, with bools as
            // "True"/"False" and floats using '.'.
            Query(Protocol.Set + " " + key + ": " + Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public override float Offset
        {
            get => offset;
            set
            {
                // Held only here and passed on, for the owner to store.
                offset = value;
                OffsetChanged?.Invoke(value);
            }
        }

        public override float MechanicalPosition => Get<float>(Protocol.Position);

        public override void MoveMechanical(float position)
        {
            Query(Protocol.Move + " " + position.ToString(CultureInfo.InvariantCulture));
        }

        public void Move(float position)
        {
            // C# % keeps the sign, so +720 makes the sum positive before the last % 360:
            // mechanical 10 and move -370 give -370 % 360 = -10, then 10 - 10 + 720 = 720, then 0.
            MoveMechanical((MechanicalPosition + position % 360 + 720) % 360);
        }

        public void Halt() => Query(Protocol.Halt);
        public void Home() => Query(Protocol.Home);
        public void Park() => Query(Protocol.Park);

        public bool IsMoving => Get<bool>(Protocol.Moving);
        public bool IsHomed => Get<bool>(Protocol.Homed);
        public bool IsHoming => Get<bool>(Protocol.Homing);
        /// <summary>
        /// A device target of 350 with an offset of 20 gives (350 + 20 + 360) % 360 = 10.
        /// </summary>
        public float TargetPosition => (Get<float>(Protocol.Target) + Offset + 360f) % 360f;
        public int Resolution => Get<int>(Protocol.Resolution);
        /// <summary>
        /// A resolution of 4096 gives about 0.088 degrees per step; a resolution of 0 gives
        /// infinity from float division.
        /// </summary>
        public float StepSize => 360f / Resolution;
        public string FirmwareVersion => Get<string>(Protocol.FirmwareVersion);

        public bool Reverse
        {
            get => Get<bool>(Protocol.Reverse);
            set => Set(Protocol.Reverse, value);
        }

        public float ParkPosition
        {
            get => Get<float>(Protocol.ParkPosition);
            set => Set(Protocol.ParkPosition, value);
        }

        public bool CanReverse => true;
        public string Name => AttributeAccess.GetDriverName(GetType());
        public string Description => AttributeAccess.GetDescription(GetType());
        public string DriverInfo => AttributeAccess.GetDriverInfo(GetType());
        public string DriverVersion => AttributeAccess.GetDriverVersion(GetType());
        public short InterfaceVersion => 3;
        /// <summary>
        /// A new empty list on each read.
        /// </summary>
        public ArrayList SupportedActions => new ArrayList();

        public string Action(string actionName, string actionParameters) => throw new NotSupportedException("Action " + actionName + " is not supported.");
        public void CommandBlind(string command, bool raw) => throw new NotSupportedException("CommandBlind is not supported.");
        public bool CommandBool(string command, bool raw) => throw new NotSupportedException("CommandBool is not supported.");
        public string CommandString(string command, bool raw) => throw new NotSupportedException("CommandString is not supported.");
        public void SetupDialog() => throw new NotSupportedException("The hub's setup window configures the rotator.");

        public void Dispose()
        {
            // The connection settings stay, so the object can connect again later.
            Connected = false;
        }
    }
}
