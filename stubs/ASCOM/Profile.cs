// Stand-in for the ASCOM platform's Profile (ASCOM.Utilities): driver settings kept in one text file per
// device type (ASCOM/Profile/<DeviceType>.txt under the user's application-data folder), so they survive a
// restart. Each line is "DriverID\Name=Value", or "DriverID\SubKey\Name=Value" when a sub key is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ASCOM.Utilities
{
    public class Profile : IDisposable
    {
        private static readonly object fileLock = new object();

        public string DeviceType { get; set; } = "Telescope";

        private string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "ASCOM", "Profile", DeviceType + ".txt");

        private static string Key(string driverId, string name, string subKey) => driverId + "\\" + (subKey == "" ? "" : subKey + "\\") + name;

        private Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(FilePath))
                foreach (var line in File.ReadAllLines(FilePath).Where(l => l.Contains("=")))
                    values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            return values;
        }

        public string GetValue(string driverId, string name, string subKey, string defaultValue)
        {
            lock (fileLock)
                return Read().TryGetValue(Key(driverId, name, subKey), out var value) ? value : defaultValue;
        }

        public void WriteValue(string driverId, string name, string value)
        {
            lock (fileLock)
            {
                var values = Read();
                values[Key(driverId, name, "")] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // Written aside and swapped in, so a reader in another process never sees half a file.
                File.WriteAllLines(FilePath + ".new", values.Select(kv => kv.Key + "=" + kv.Value));
                if (File.Exists(FilePath))
                    File.Replace(FilePath + ".new", FilePath, null);
                else
                    File.Move(FilePath + ".new", FilePath);
            }
        }

        public void Dispose() { }
    }
}
