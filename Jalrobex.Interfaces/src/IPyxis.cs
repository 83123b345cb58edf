using ASCOM.DeviceInterface;
using System;

namespace Jalrobex.Interfaces
{
    public interface IPyxis : IRotatorV3
    {
        void Home();
        void Park();
        void SetupDialog();

        PyxisModels Model { get; }
        ConnectionTypes ConnectionMode { get; }
        Guid InstanceUUID { get; }
        bool IsHomed { get; }
        bool IsHoming { get; }
        /// <summary>
        /// Angle the rotator moves to when Park is called.
        /// </summary>
        float ParkPosition { get; set; }

        /// <summary>
        /// The connection string as the user entered it
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// Sets up the connection with the given parameters.
        /// </summary>
        void SetConnection(ConnectionTypes connectionMode, string connectionString);

    }

    public enum PyxisModels { PyxisG1, PyxisG3, PyxisLE, PyxisSIM, PyxisAlpaca, Unknown }
}
