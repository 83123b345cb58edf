namespace Jalrobex.Interfaces
{
    /// <summary>
    /// Declared in ConnectionMode.cs but named ConnectionTypes.
    /// </summary>
    public enum ConnectionTypes 
    { 
        Serial, 
        Ethernet, 
        WiFi, 
        USB_HID, 
        Simulator,
        PyxisLE
    }
}
