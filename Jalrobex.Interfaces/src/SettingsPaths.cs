/*
 * Builds per-instance rotator settings file paths under an older and a newer base folder. Both
 * path methods share the Jalrobex/PyxisData subfolder, a folder per driver GUID and an
 * Instance-N.xml file name, so only the base differs. On Windows the older base is the
 * machine-wide common data folder and the newer one is the per-user local folder. Elsewhere both
 * use the per-user ApplicationData folder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Jalrobex.Interfaces
{
    public class SettingsPaths
    {
        public static string GetSettingsFilePathRotatorOld(Guid driverGUID, int instanceID)
        {
            string subPath = Path.Combine("Jalrobex", "PyxisData");
            // Guid.ToString() gives the hyphenated 32-digit form, so each driver GUID gets its own
            // folder and each instance number its own file.
            return Path.Combine(ApplicationDataPathOld, subPath, driverGUID.ToString(), "Instance-" + instanceID.ToString() + ".xml");
        }

        public static string GetSettingsFilePathRotatorNew(Guid driverGUID, int instanceID)
        {
            string subPath = Path.Combine("Jalrobex", "PyxisData");
            return Path.Combine(ApplicationDataPathNew, subPath, driverGUID.ToString(), "Instance-" + instanceID.ToString() + ".xml");
        }

        public static string ApplicationDataPathOld
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
        }

        public static string ApplicationDataPathNew
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                // DoNotVerify: the folder may not exist yet (the settings file makes it), and without it the
                // path would come back empty and the settings would go to the working directory.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            }
        }
    }
}
