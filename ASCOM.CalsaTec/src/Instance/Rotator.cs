/*
 * Exposes a COM-visible ASCOM IRotatorV3 driver whose members forward to a device object shared
 * per InstanceID and reached through the connection manager, with each driver instance registering
 * its own client id for connecting, disconnecting and disposing. When SharedResources reports
 * alt-az mode for the instance, Move and MoveAbsolute send targets to the AltAzCores object, and
 * Position, TargetPosition and IsMoving are read from it instead of the device. A
 * TransactionTimeoutLock is restarted on every such move, so IsMoving reports true for up to three
 * seconds, or until Halt, before the cores' own state is consulted. The file also declares the COM
 * class factory interface.
 */
using ASCOM.DeviceInterface;
using ASCOM.CalsaTec.Properties;
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Jalrobex.Interfaces;
using EvvoMex.Utilities;
using Pyxis.DeviceManager;
using System.Diagnostics;
using System.Windows.Forms;

namespace ASCOM.CalsaTec.Instance
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class Rotator : ReferenceCountedObjectBase, IRotatorV3
    {
        #region Variables and Constants

        /// <summary>
        /// Selects which connection manager, shared device and alt-az state this driver instance
        /// uses; it is fixed at construction.
        /// </summary>
        internal int InstanceID { get; }

        /// <summary>
        /// Issued by the manager at construction; Connected and Dispose pass it so the manager can
        /// track this instance apart from other clients of the same device.
        /// </summary>
        private readonly Guid clientId; // unique identifier for the client

        /// <summary>
        /// Shared by Move, MoveAbsolute, Halt and IsMoving, and only used in alt-az mode. It is
        /// marked complete at construction, so no window is open before any move is made.
        /// </summary>
        private readonly TransactionTimeoutLock IsMovingLock = new TransactionTimeoutLock(3000) { Complete = true };

        /// <summary>
        /// Resolved again on every access, so each member reaches the manager for the current
        /// InstanceID at call time.
        /// </summary>
        private IConnectionManager manager => PyxisManager.GetConnectionManager(InstanceID);

        private IPyxis myRotator => manager.Pyxis;

        #endregion Variables and Constants

        #region Inti Dispose

        public Rotator()
        {
            // Reads InstanceIDAttribute declared directly on the runtime type, ignoring inherited
            // attributes; a type without it falls back to instance 1.
            var attr = (InstanceIDAttribute)GetType().GetCustomAttribute(typeof(InstanceIDAttribute), false);
            InstanceID = attr?.InstanceID ?? 1;

            // Must follow the InstanceID assignment, because manager resolves through InstanceID.
            clientId = manager.GetNewClientId();
        }

        public Rotator(int instanceID)
        {
            this.InstanceID = instanceID;

            clientId = manager.GetNewClientId();
        }

        #endregion Inti Dispose

        #region Methods

        /// <summary>
        /// Checks the shared device's Connected flag, not this client's; it is called by Halt,
        /// Move, MoveAbsolute, IsMoving, Reverse and StepSize, while Position, TargetPosition, Sync
        /// and MoveMechanical go to the device or cores without it.
        /// </summary>
        private void AssertConnected()
        {
            if (!myRotator.Connected)
                throw new NotConnectedException("Operation cannot be completed. Device is not connected.");
        }

        /// <summary>
        /// Launches a configuration dialog to choose the rotator we wish to connect to. 
        /// </summary>
        public void SetupDialog()
        {
            using (InterfaceSetup setup = new InterfaceSetup(InstanceID)) // Launch the dialog box to allow an element to be selected.
            {
                setup.ShowDialog();
            }
        }

        public string Action(string actionName, string actionParameters)
        {
            try
            {
                // Five action names are answered here from device properties or commands; boolean
                // results come back as "True" or "False", and Home and Park return an empty
                // string. Any other name is passed to the device's own Action.
                switch (actionName)
                {
                    case "IsHomed":
                        return myRotator.IsHomed.ToString();
                    case "IsHoming":
                        return myRotator.IsHoming.ToString();
                    case "Home":
                        myRotator.Home();
                        return string.Empty;
                    case "Park":
                        myRotator.Park();
                        return string.Empty;
                    case "GetModel":
                        return myRotator.Model.ToString();
                    default:
                        return myRotator.Action(actionName, actionParameters);
                }
            }
            catch { throw; }
        }

        public void CommandBlind(string command, bool raw)
        {
            try
            {
                myRotator.CommandBlind(command, raw);
            }
            catch { throw; }
        }

        public bool CommandBool(string command, bool raw)
        {
            try
            {
                return myRotator.CommandBool(command, raw);
            }
            catch { throw; }
        }

        public string CommandString(string command, bool raw)
        {
            try
            {
                return myRotator.CommandString(command, raw);
            }
            catch { throw; }
        }

        public void Dispose()
        {
            try
            {
                manager.DisconnectClient(clientId);
                // Disposes the shared device object only once no other client of this InstanceID
                // keeps it connected.
                if (!myRotator.Connected)
                    myRotator.Dispose();
            }
            catch { throw; }
        }

        public void Halt()
        {
            try
            {
                AssertConnected();
                myRotator.Halt();
                // Ends the three-second window opened by an alt-az move, so IsMoving falls through
                // to the cores' state at once; outside alt-az mode the lock is never read, so this
                // has no effect there.
                IsMovingLock.Complete = true;
            }
            catch { throw; }
        }

        public void Move(Single deltaDegrees)
        {
            try
            {
                AssertConnected();
                // The C# remainder keeps the sign, so -370 becomes -10 and 725 becomes 5; the
                // delta is not forced into the 0 to 360 range.
                deltaDegrees %= 360;
                if (SharedResources.AltAzMode(InstanceID))
                {
                    // The target is relative to the current alt-az corrected position and is not
                    // wrapped here: with Position 350 and a delta of 20, 370 is passed to
                    // MoveRotator.
                    SharedResources.AltAzCores(InstanceID).MoveRotator(deltaDegrees + Position);
                    // Restarted after the command, so IsMoving reports true for the next three
                    // seconds even before the cores show motion.
                    IsMovingLock.Reset();
                }
                else
                    myRotator.Move(deltaDegrees);
            }
            catch { throw; }
        }

        public void MoveAbsolute(Single position)
        {
            try
            {
                AssertConnected();
                // For example, -10 becomes 35990 % 360 = 350, and 370 becomes 36370 % 360 = 10.
                position = (position + 36000) % 360; // Correct in the event that the demand position is out of range.
                if (SharedResources.AltAzMode(InstanceID))
                {
                    SharedResources.AltAzCores(InstanceID).MoveRotator(position);
                    IsMovingLock.Reset();
                }
                else
                    myRotator.MoveAbsolute(position);
            }
            catch { throw; }
        }

        /// <summary>
        /// Passed straight to the device in both modes, with no connection check and no wrapping.
        /// </summary>
        public void Sync(Single Position) { myRotator.Sync(Position); }

        public void MoveMechanical(Single Position)
        {
            // Uses the same wrap as MoveAbsolute, so 400 becomes 40, but the call always goes
            // straight to the device with no connection check and no alt-az routing.
            Position = (Position + 36000) % 360;
            myRotator.MoveMechanical(Position);
        }

        public bool Connected
        {
            // Reports the state of this client id in the manager, which can differ from the shared
            // device's Connected flag that AssertConnected tests.
            get => manager.IsClientConnected(clientId);
            set
            {
                if (value == true)
                    manager.ConnectClient(clientId);
                else
                    manager.DisconnectClient(clientId);

            }
        }

        public string Description
        {
            get
            {
                try
                {
                    return myRotator.Description;
                }
                catch { throw; }
            }
        }
        public string DriverInfo
        {
            get
            {
                try
                {
                    return myRotator.DriverInfo;
                }
                catch { throw; }
            }
        }

        public string DriverVersion
        {
            get
            {
                try
                {
                    return myRotator.DriverVersion;
                }
                catch { throw; }
            }
        }

        public Int16 InterfaceVersion => 3;

        public string Name => myRotator.Name;

        /// <summary>
        /// A new list is built on each read, so callers can change it without touching the device's
        /// collection.
        /// </summary>
        public ArrayList SupportedActions { get { return new ArrayList(myRotator.SupportedActions); } }

        public bool CanReverse => myRotator.CanReverse;

        public bool IsMoving
        {
            get
            {
                try
                {
                    AssertConnected();
                    // In alt-az mode the answer comes from the lock first and the cores second,
                    // never from the device.
                    if (SharedResources.AltAzMode(InstanceID))
                    {
                        if (!IsMovingLock.Complete) return true; // Allow 3s to pass before passing moving test result back.
                        else return SharedResources.AltAzCores(InstanceID).IsMoving;
                    }
                    else
                    {
                        return myRotator.IsMoving;
                    }
                }
                catch { throw; }
            }
        }

        public Single Position
        {
            get
            {
                try
                {
                    // This read has no connection check; in alt-az mode it returns the cores'
                    // corrected position, which Move also uses as its base.
                    if (SharedResources.AltAzMode(InstanceID))
                        return SharedResources.AltAzCores(InstanceID).CorrectedPosition;
                    else
                    {
                        return myRotator.Position;
                    }
                }
                catch { throw; }
            }
        }

        public bool Reverse
        {
            get
            {
                AssertConnected();
                try
                {
                    return myRotator.Reverse;
                }
                catch { throw; }
            }
            set
            {
                AssertConnected();
                try
                {
                    myRotator.Reverse = value;
                    // Blocks the caller, polling every 100 ms, until the device stops homing and
                    // moving after the direction change; the wait has no time limit.
                    while (myRotator.IsHoming || myRotator.IsMoving)
                        Thread.Sleep(100);
                }
                catch { throw; }
            }
        }

        public Single StepSize
        {
            get
            {
                AssertConnected();
                try
                {
                    return myRotator.StepSize;
                }
                catch { throw; }
            }
        }

        public Single TargetPosition
        {
            get
            {
                try
                {
                    // In alt-az mode the target is read from the cores, where Move and
                    // MoveAbsolute send their commands, rather than from the device.
                    if (SharedResources.AltAzMode(InstanceID))
                        return SharedResources.AltAzCores(InstanceID).TargetPostion;
                    else
                    {
                        return myRotator.TargetPosition;
                    }
                }
                catch { throw; }
            }
        }

        public Single MechanicalPosition => myRotator.MechanicalPosition;
        #endregion Methods
    }

    /// <summary>
    /// Represents a window that counts as complete once its timeout in milliseconds has strictly
    /// passed or once the flag is set, whichever comes first. The stopwatch starts at construction,
    /// so Complete also turns true on its own after the first timeout.
    /// </summary>
    internal class TransactionTimeoutLock
    {
        private bool complete = false;
        private readonly Stopwatch stopwatch = new Stopwatch();
        

        internal TransactionTimeoutLock(uint milliseconds = 2000)
        {

            this.Timeout = milliseconds;
            stopwatch.Start();
        }

        internal uint Timeout { get; set; }

        internal bool Complete
        {
            get
            {
                // With the 3000 ms timeout, a read at 2999 ms after Reset is false and one at 3001
                // ms is true. Setting Complete to false does not restart the stopwatch, so once
                // the timeout has passed it stays true until Reset.
                return stopwatch.ElapsedMilliseconds > this.Timeout || this.complete;
            }
            set { complete = value; }
        }

        internal void Reset()
        {
            // Stopwatch.Reset stops and zeroes the clock, so Start is needed to reopen the window;
            // clearing the flag as well makes Complete false until the timeout passes again.
            stopwatch.Reset();
            stopwatch.Start();
            this.complete = false;
        }
    }
}

namespace ASCOM.CalsaTec
{
    #region Class Factory

    /// <summary>
    /// Declares the standard COM IClassFactory interface under its well-known IID; ComImport makes
    /// the runtime treat it as an existing COM interface rather than one defined here.
    /// </summary>
    [Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport, ComVisible(false)]
    public interface IClassFactory
    {
        /// <summary>
        /// Creates an object for riid and returns its interface pointer in ppvObject; pUnkOuter is
        /// the aggregating outer object, if any.
        /// </summary>
        void CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);
        /// <summary>
        /// Passing true keeps the server loaded, and false releases that hold.
        /// </summary>
        void LockServer(bool fLock);
    }

    #endregion Class Factory
}
