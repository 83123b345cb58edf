/*
 * Keeps per-instance rotator state for the alt-az derotation feature. Each setting lives in the
 * ASCOM Profile under device type "Rotator", keyed by the ProgID that GetProgID derives from the
 * instance number. InitAltAz starts a core for every instance whose stored AltAzMode flag is true.
 * The setters write the Profile and, where relevant, start, stop or update the running
 * AltAzInstance in ActiveAltAzCores. Telescope drivers are cached per instance in Telescopes.
 */
using System;
using System.Collections.Generic;
using ASCOM.DeviceInterface;
using ASCOM.DriverAccess;
using ASCOM.Utilities;
using Jalrobex.Windows;
using Pyxis.DeviceManager;
using static Pyxis.DeviceManager.PyxisManager;

namespace ASCOM.CalsaTec
{
    public static class SharedResources
    {
        private const string PROGRAM_ID = "ASCOM.PyxisUniversal.Rotator";
        /// <summary>
        /// Maps an instance number to its running AltAzInstance; entries are always disposed before
        /// they are removed.
        /// </summary>
        internal static Dictionary<int, AltAzInstance> ActiveAltAzCores = new Dictionary<int, AltAzInstance>();
        /// <summary>
        /// Telescope drivers per instance, created lazily by GetTelescope and rebuilt by
        /// ChangeTelescope.
        /// </summary>
        internal static Dictionary<int, ITelescopeV3> Telescopes = new Dictionary<int, ITelescopeV3>();
        /// <summary>
        /// Instance 0 uses PROGRAM_ID; other instances embed the number, e.g. 2 gives
        /// "ASCOM.PyxisUniversal2.Rotator".
        /// </summary>
        internal static string GetProgID(int Index)
        {
            if (Index == 0)
                return PROGRAM_ID;

            return string.Format("ASCOM.PyxisUniversal{0}.Rotator", Index);
        }
        static SharedResources()
        {
            // The value is discarded; the read only evaluates the FoundPyxisG3s getter the first
            // time this class is used.
            _ = G3Discovery.FoundPyxisG3s;
        }
        internal static void InitAltAz()
        {
            // Only the instance numbers that GetRotators reports are checked, and a core starts
            // only where AltAzMode reads true.
            var keys = GetRotators().GetKeys();

            foreach (var DriverInstanceNumber in keys)
                if (AltAzMode(DriverInstanceNumber))
                    StartAltAzMode(DriverInstanceNumber);
        }

        internal static bool AltAzMode(int InstanceID)
        {
            bool OutBool;
            using (Profile profile = new Profile())
            {
                profile.DeviceType = "Rotator";
                // A missing value defaults to "False", and a string that does not parse also gives
                // false.
                return bool.TryParse(profile.GetValue(GetProgID(InstanceID), "AltAzMode", string.Empty, false.ToString()), out OutBool) ? OutBool : false;
            }
        }
        internal static void AltAzMode(int InstanceID, bool State)
        {
            using (Profile profile = new Profile())
            {
                profile.DeviceType = "Rotator";
                profile.WriteValue(GetProgID(InstanceID), "AltAzMode", State.ToString());
            }
            //Shutdown the instance if AltAz mode is either enabled or disabled.
            if (State)
                StartAltAzMode(InstanceID);
            else if (ActiveAltAzCores.ContainsKey(InstanceID))
            {
                // Disabling disposes the core before removing it; if the instance has no core,
                // nothing happens.
                ActiveAltAzCores[InstanceID].Dispose();
                ActiveAltAzCores.Remove(InstanceID);
            }
        }
        internal static void StartAltAzMode(int InstanceID)
        {
            try
            {
                // The old core is disposed and removed first, so Add below cannot throw on a
                // duplicate key and the old core is not left undisposed.
                if (ActiveAltAzCores.ContainsKey(InstanceID))
                {
                    ActiveAltAzCores[InstanceID].Dispose();
                    ActiveAltAzCores.Remove(InstanceID);
                }
                ActiveAltAzCores.Add(InstanceID, new AltAzInstance(InstanceID));
                // If InitUI or the ProgID assignment throws, the exception is only logged and the
                // entry added above stays in the dictionary.
                ActiveAltAzCores[InstanceID].InitUI();
                ActiveAltAzCores[InstanceID].AltAzCore.TelescopeProgID = TelescopeProgID(InstanceID);
            }
            catch (System.Exception ex)
            {
                EventLogger.LogMessage(ex);
            }
        }
        internal static string TelescopeProgID(int InstanceID)
        {
            using (Profile profile = new Profile())
            {
                profile.DeviceType = "Rotator";
                // Falls back to the ASCOM telescope simulator when no ProgID is stored.
                return profile.GetValue(GetProgID(InstanceID), "TelescopeProgID", string.Empty, "ASCOM.Simulator.Telescope");
            }
        }
        internal static void TelescopeProgID(int InstanceID, string ProgID)
        {
            using (Profile profile = new Profile())
            {
                profile.DeviceType = "Rotator";
                profile.WriteValue(GetProgID(InstanceID), "TelescopeProgID", ProgID);
            }
            try
            {
                // Re-reads the stored value and pushes it to the running core. With no core for
                // this instance, the KeyNotFoundException is swallowed and the value is applied at
                // the next StartAltAzMode.
                ActiveAltAzCores[InstanceID].AltAzCore.TelescopeProgID = TelescopeProgID(InstanceID);
            }
            catch { }
        }
        internal static bool ReverseDerotation(int InstanceID)
        {
            using (Profile profile = new Profile())
            {
                profile.DeviceType = "Rotator";
                return bool.TryParse(profile.GetValue(GetProgID(InstanceID), "ReverseDerotation", string.Empty, false.ToString()), out bool OutBool) ? OutBool : false;
            }
        }
        internal static void ReverseDerotation(int InstanceID, bool Value)
        {
            using (Profile profile = new Profile())
            {
                profile.DeviceType = "Rotator";
                profile.WriteValue(GetProgID(InstanceID), "ReverseDerotation", Value.ToString());
            }
        }
        internal static bool CorrectForSlews(int InstanceID)
        {
            using (Profile profile = new Profile())
            {
                profile.DeviceType = "Rotator";
                // Unlike the other flags, this one defaults to true, both when it is absent and
                // when it is unparsable.
                return bool.TryParse(profile.GetValue(GetProgID(InstanceID), "CorrectForSlews", string.Empty, true.ToString()), out bool OutBool) ? OutBool : true;
            }
        }
        internal static void CorrectForSlews(int InstanceID, bool Value)
        {
            using (Profile profile = new Profile())
            {
                profile.DeviceType = "Rotator";
                profile.WriteValue(GetProgID(InstanceID), "CorrectForSlews", Value.ToString());
            }
        }
        internal static bool UsePW4Data(int InstanceID)
        {
            using (Profile profile = new Profile())
            {
                profile.DeviceType = "Rotator";
                return bool.TryParse(profile.GetValue(GetProgID(InstanceID), "UsePW4Data", string.Empty, false.ToString()), out bool OutBool) ? OutBool : false;
            }
        }
        internal static void UsePW4Data(int InstanceID, bool Value)
        {
            using (Profile profile = new Profile())
            {
                profile.DeviceType = "Rotator";
                profile.WriteValue(GetProgID(InstanceID), "UsePW4Data", Value.ToString());
            }
        }
        public static AltAzEngine.CoreInstance AltAzCores(int InstanceID)
        {
            // Indexing assumes a core exists whenever PyxisManager still has the rotator. If not,
            // the indexer throws KeyNotFoundException.
            if (PyxisManager.ContainsRotator(InstanceID))
                return ActiveAltAzCores[InstanceID].AltAzCore;

            // For a rotator PyxisManager no longer has, any leftover core is disposed and removed
            // before the exception is thrown.
            if (ActiveAltAzCores.ContainsKey(InstanceID))
            {
                ActiveAltAzCores[InstanceID].Dispose();
                ActiveAltAzCores.Remove(InstanceID);
            }
            throw new System.Exception(string.Format("Instance {0} is inactive", InstanceID));
        }
        internal static ITelescopeV3 GetTelescope(int instanceID)
        {
            // The driver is built once from the ProgID stored at that time; later ProgID changes
            // take effect only through ChangeTelescope.
            if (!Telescopes.ContainsKey(instanceID))
                Telescopes.Add(instanceID, new Telescope(TelescopeProgID(instanceID)));
            return Telescopes[instanceID];
        }
        internal static void ChangeTelescope(int instanceID)
        {
            if (Telescopes.ContainsKey(instanceID))
            {
                // Disconnect failures are ignored so the old driver is still disposed and
                // replaced. An instance with no cached telescope is left untouched.
                try { Telescopes[instanceID].Connected = false; } catch { }
                (Telescopes[instanceID] as IDisposable)?.Dispose();
                Telescopes.Remove(instanceID);
                Telescopes.Add(instanceID, new Telescope(TelescopeProgID(instanceID)));
            }
        }
        internal static void DisposeAll()
        {
            foreach (var kvp in ActiveAltAzCores)
            {
                // Each disposal failure is swallowed so the remaining cores are still disposed;
                // the dictionary itself is not cleared.
                try { kvp.Value.Dispose(); } catch { }
            }
        }
    }
}
