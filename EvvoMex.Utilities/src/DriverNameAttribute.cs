/*
 * Attaches a driver name string to a class, stored unchanged and returned through
 * AttributeAccess.GetDriverName.
 */
using System;

namespace EvvoMex.Utilities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DriverNameAttribute : Attribute
    {
        private readonly string driverName;

        public DriverNameAttribute(string name)
        {
            driverName = name;
        }

        public string GetDriverName()
        {
            return driverName;
        }
    }
}
