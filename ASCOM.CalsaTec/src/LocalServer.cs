using System;
using System.Threading;
using System.Windows.Forms;

namespace ASCOM.CalsaTec
{
    /// <summary>
    /// The driver's local server: starts derotation where it was left on, shows the hub window (the setup of
    /// instance 0) and stops derotation at exit. It counts the driver objects alive. Registering the driver
    /// objects with COM is Windows-only and not built here.
    /// </summary>
    public static class LocalServer
    {
        private static int objectCount;

        internal static void CountObject(int change)
        {
            Interlocked.Add(ref objectCount, change);
        }

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            SharedResources.InitAltAz();
            Application.Run(new InterfaceSetup(0));
            SharedResources.DisposeAll();
        }
    }

    /// <summary>
    /// Base of the driver objects, so the local server counts those alive.
    /// </summary>
    public class ReferenceCountedObjectBase
    {
        public ReferenceCountedObjectBase()
        {
            LocalServer.CountObject(1);
        }

        ~ReferenceCountedObjectBase()
        {
            LocalServer.CountObject(-1);
        }
    }

    /// <summary>
    /// The setup window of one instance.
    /// </summary>
    public class InterfaceSetup : Form
    {
        public InterfaceSetup(int instanceID)
        {
            Text = "Pyxis Rotator Hub - " + SharedResources.GetProgID(instanceID);
            ClientSize = new System.Drawing.Size(465, 515);
            Controls.Add(new PyxisSetupControl(instanceID));
        }
    }
}
