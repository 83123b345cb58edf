namespace EvvoMex.Utilities
{
    /// <summary>
    /// Settings of type T persisted to a file at DataPath. T needs a parameterless constructor so
    /// defaults can be created.
    /// </summary>
    public class FileSettingsStorage<T> where T : new()
    {
        public string DataPath { get; set; }

        public FileSettingsStorage(string path)
        {
            DataPath = path;
            // Loading in the constructor means Settings is never null after construction.
            Load();
        }

        // load data from the file, or start with defaults if that fails
        internal void Load()
        {
            try
            {
                // Any failure, including a missing or unreadable file, is swallowed and replaced
                // with defaults below.
                this.Settings = FileSerializer.DeSerializeObjectFromFile<T>(this.DataPath);
            }
            catch
            {
                this.Settings = new T();
            }
        }
        public T Settings { get; private set; }

        // save data to the file
        public void Save()
        {
            // Writes to DataPath as it is now; changing DataPath after construction redirects
            // saves without reloading.
            FileSerializer.SerializeObject<T>(this.Settings, this.DataPath);
        }
    }
}
