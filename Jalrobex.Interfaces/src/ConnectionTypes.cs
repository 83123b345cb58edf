/*
 * Enumerates the ways a rotator connection can be made, including a simulator.
 */
namespace Jalrobex.Interfaces
{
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
