/*
 * Tags a class with a Guid, parsed once from the string given in the attribute.
 */
using System;

namespace EvvoMex.Utilities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DriverGuidAttribute : Attribute
    {
        private readonly Guid driverGuid;

        public DriverGuidAttribute(string guid)
        {
            // Malformed text throws FormatException here.
            driverGuid = new Guid(guid);
        }

        public Guid GetDriverGuid()
        {
            return driverGuid;
        }
    }
}
