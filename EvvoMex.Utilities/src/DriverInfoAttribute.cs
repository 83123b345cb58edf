/*
 * Attaches a driver information string to a class, stored unchanged and returned through
 * AttributeAccess.GetDriverInfo.
 */
using System;

namespace EvvoMex.Utilities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DriverInfoAttribute : Attribute
    {
        private readonly string driverInfo;

        public DriverInfoAttribute(string info)
        {
            driverInfo = info;
        }

        public string GetDriverInfo()
        {
            return driverInfo;
        }
    }
}
