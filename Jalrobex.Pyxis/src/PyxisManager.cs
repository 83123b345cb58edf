/*
 * Keeps one rotator driver per instance number, with its connection and offset stored in that
 * instance's settings file. Each instance also gets one ConnectionManager, which shares the driver
 * among clients. Put builds a driver from the stored settings and hooks offset changes to save the
 * file. The static constructor does this for instance 0 without requiring a device to answer.
 * UpdateRotatorTypeAndConnection does it for any instance with a new connection, and saves only
 * once the driver is built.
 */
using System;
using System.Collections.Generic;
using EvvoMex.Utilities;
using Jalrobex.Interfaces;
using Jalrobex.Pyxis;

namespace Pyxis.DeviceManager
{
    /// <summary>
    /// What is kept of each instance between runs.
    /// </summary>
    public class InstanceSettings
    {
        public ConnectionTypes ConnectionType { get; set; }
        /// <summary>
        /// Starts empty rather than null, which Create treats as no port to probe.
        /// </summary>
        public string ConnectionString { get; set; } = "";
        public float Offset { get; set; }
    }

    /// <summary>
    /// The clients of one instance's rotator: the device stays connected while any client is.
    /// </summary>
    public interface IConnectionManager
    {
        IPyxis Pyxis { get; }
        Guid GetNewClientId();
        void ConnectClient(Guid clientId);
        void DisconnectClient(Guid clientId);
        bool IsClientConnected(Guid clientId);
    }

    internal class ConnectionManager : IConnectionManager
    {
        private readonly int instanceID;
        /// <summary>
        /// The set makes a client that connects twice count once.
        /// </summary>
        private readonly HashSet<Guid> connectedClients = new HashSet<Guid>();

        internal ConnectionManager(int instanceID)
        {
            this.instanceID = instanceID;
        }

        public IPyxis Pyxis => PyxisManager.GetRotator(instanceID);

        public Guid GetNewClientId() => Guid.NewGuid();

        /// <summary>
        /// The device is connected before the client is recorded, so a failing connect leaves the
        /// client unrecorded.
        /// </summary>
        public void ConnectClient(Guid clientId)
        {
            lock (connectedClients)
            {
                Pyxis.Connected = true;
                connectedClients.Add(clientId);
            }
        }

        public void DisconnectClient(Guid clientId)
        {
            lock (connectedClients)
            {
                // Only the removal of the last recorded client disconnects the device. An unknown
                // or repeated id changes nothing.
                if (connectedClients.Remove(clientId) && connectedClients.Count == 0)
                    Pyxis.Connected = false;
            }
        }

        public bool IsClientConnected(Guid clientId)
        {
            // A client also needs the device itself to be connected. The device can be
            // disconnected without DisconnectClient, as Put does to a driver it replaces.
            lock (connectedClients)
                return connectedClients.Contains(clientId) && Pyxis.Connected;
        }
    }

    /// <summary>
    /// The rotator of each instance, with its connection kept in the instance's settings file. Instance 0
    /// always exists; others come with UpdateRotatorTypeAndConnection.
    /// </summary>
    public static class PyxisManager
    {
        private static readonly Guid driverGuid = AttributeAccess.GetDriverGuid(typeof(PyxisRotator));
        /// <summary>
        /// Guarded by locking itself; managers is guarded by the same lock.
        /// </summary>
        private static readonly KeyedList<int, IPyxis> rotators = new KeyedList<int, IPyxis>();
        private static readonly Dictionary<int, ConnectionManager> managers = new Dictionary<int, ConnectionManager>();

        static PyxisManager()
        {
            Put(0, Storage(0), false);
        }

        private static FileSettingsStorage<InstanceSettings> Storage(int instanceID)
        {
            return new FileSettingsStorage<InstanceSettings>(SettingsPaths.GetSettingsFilePathRotatorNew(driverGuid, instanceID));
        }

        public static IPyxis GetRotator(int instanceID)
        {
            lock (rotators)
                return rotators.GetValue(instanceID);
        }

        public static KeyedList<int, IPyxis> GetRotators() => rotators;

        public static bool ContainsRotator(int instanceID)
        {
            lock (rotators)
                return rotators.ContainsKey(instanceID);
        }

        public static IConnectionManager GetConnectionManager(int instanceID)
        {
            lock (rotators)
                return managers[instanceID];
        }

        /// <summary>
        /// Replaces the instance's driver with one for the given connection, and keeps that connection.
        /// </summary>
        public static void UpdateRotatorTypeAndConnection(int instanceID, ConnectionTypes connectionType, string connectionString)
        {
            // A fresh storage object for the instance. Its settings are changed before Put so the
            // driver is built from the new connection, and they are saved only if Put returns, so
            // a connection nobody answers on is not kept.
            var storage = Storage(instanceID);
            storage.Settings.ConnectionType = connectionType;
            storage.Settings.ConnectionString = connectionString;
            Put(instanceID, storage, true);
            storage.Save();
        }

        private static void Put(int instanceID, FileSettingsStorage<InstanceSettings> storage, bool deviceMustAnswer)
        {
            var settings = storage.Settings;
            // Runs before Create. If Create then throws, the old driver stays in the list,
            // disconnected.
            if (ContainsRotator(instanceID))
                GetRotator(instanceID).Connected = false;
            var driver = Create(settings.ConnectionType, settings.ConnectionString, deviceMustAnswer);
            driver.SetConnection(settings.ConnectionType, settings.ConnectionString);
            driver.Offset = settings.Offset;
            // The closure holds this settings object and storage. Offset changes on the driver are
            // therefore written to the file of the instance it was built for.
            driver.OffsetChanged = offset =>
            {
                settings.Offset = offset;
                storage.Save();
            };
            lock (rotators)
            {
                // Remove-then-add keeps one driver per instance. The manager is kept across
                // replacements because it looks the driver up on each use.
                if (rotators.ContainsKey(instanceID))
                    rotators.RemoveValue(instanceID);
                rotators.Add(new KeyValueSerial<int, IPyxis>(instanceID, driver));
                if (!managers.ContainsKey(instanceID))
                    managers.Add(instanceID, new ConnectionManager(instanceID));
            }
        }

        private static PyxisRotator Create(ConnectionTypes connectionType, string connectionString, bool deviceMustAnswer)
        {
            switch (connectionType)
            {
                case ConnectionTypes.Ethernet:
                    // Ethernet always gives a G3 driver and PyxisLE an LE driver, without probing.
                    return new Jalrobex.Pyxis.G3.Rotator();
                case ConnectionTypes.PyxisLE:
                    return new Jalrobex.Pyxis.LE.Rotator();
                case ConnectionTypes.Serial:
                    // The device on the port tells whether it is a G1 or a G3.
                    string model = string.IsNullOrEmpty(connectionString) ? null : DeviceLink.Probe(connectionString, true, Protocol.Model)?[0];
                    // An empty connection string skips the probe. With no model and no answer
                    // required, the G1 fallback below is used. For example, at startup a stored
                    // port whose G3 is off gets a G1 driver, whereas choosing that port through
                    // UpdateRotatorTypeAndConnection throws.
                    if (model == null && deviceMustAnswer)
                        throw new InvalidConnectionStringException("No Pyxis rotator answers on " + connectionString + ".");
                    // Only an answer equal to the PyxisG3 name gives a G3 driver; any other model
                    // answer gives a G1 driver.
                    if (model == PyxisModels.PyxisG3.ToString())
                        return new Jalrobex.Pyxis.G3.Rotator();
                    return new Jalrobex.Pyxis.G1.Rotator();
                default:
                    // For instance 0 this throw happens inside the static constructor, after which
                    // every use of PyxisManager throws a TypeInitializationException.
                    throw new InvalidModeException();
            }
        }
    }
}
