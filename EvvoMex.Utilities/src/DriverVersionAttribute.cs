/*
 * Tags a class with a short version text read from the assembly that contains this attribute
 * class.
 */
using System;
using System.Reflection;

namespace EvvoMex.Utilities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DriverVersionAttribute : Attribute
    {
        private readonly string driverVersion;

        public DriverVersionAttribute(string version)
        {
            driverVersion = ("" + Assembly.GetExecutingAssembly().GetName().Version).Substring(0, 3);
        }

        public string GetDriverVersion()
        {
            return driverVersion;
        }
    }
}
