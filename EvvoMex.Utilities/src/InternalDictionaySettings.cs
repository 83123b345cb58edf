/*
 * Keeps settings as string pairs in an in-memory dictionary, so values last only as long as the
 * instance.
 */
using System.Collections.Generic;

namespace EvvoMex.Utilities
{
    public class InternalDictionaySettings : ISettingsProvider
    {
        private readonly Dictionary<string,string> settings = new Dictionary<string, string>();

        public string GetSetting(string key)
        {
            string value;
            // A missing key leaves value at its default, so callers get null rather than an
            // exception.
            settings.TryGetValue(key, out value);
            return value;
        }

        public void SetSetting(string key, string value)
        {
            if (settings.ContainsKey(key))
            {
                settings[key] = value;
            }
            else
            {
                settings.Add(key,value);
            }
        }

        public void Clear()
        {
            settings.Clear();
        }
    }
}
