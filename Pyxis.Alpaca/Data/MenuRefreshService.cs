using System;

namespace Pyxis.Alpaca.Data
{
    /// <summary>
    /// Tells the layout that what its menu shows has changed, such as a rotator that connected.
    /// </summary>
    public class MenuRefreshService
    {
        public event Action OnChange;

        public void Changed() => OnChange?.Invoke();
    }
}
