namespace EvvoMex.Utilities
{
    // This interface can be used for connecting external storage
    // providers to the driver
    public interface ISettingsProvider
    {
        void SetSetting(string key, string value);
        string GetSetting(string key);
        void Clear();
    }
}
