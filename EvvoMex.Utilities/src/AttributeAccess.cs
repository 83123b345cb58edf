/*
 * Reads driver metadata that a class carries as custom attributes, given its Type. Each method
 * walks the list from Attribute.GetCustomAttributes, which by default also includes attributes
 * inherited from base classes. It returns the value from the first attribute of its kind, or
 * throws FormatException when none is found, so callers must handle that case or pass only
 * annotated types.
 */
using System;

namespace EvvoMex.Utilities
{
    public static class AttributeAccess
    {
        public static string GetDescription(Type type)
        {
            // Scans every attribute on the type in turn; the first DescriptionAttribute ends the
            // search, so no later attribute is read.
            foreach (var attr in Attribute.GetCustomAttributes(type))
            {
                if(attr is DescriptionAttribute)
                    return ((DescriptionAttribute)attr).GetDescription();
            }
            // Reached only when the loop found no match, for example for a class with no
            // attributes at all.
            throw new FormatException("No Description Attribute attached to this class.");
        }

        public static string GetDriverInfo(Type type)
        {
            foreach (var attr in Attribute.GetCustomAttributes(type))
            {
                if (attr is DriverInfoAttribute)
                    return ((DriverInfoAttribute)attr).GetDriverInfo();
            }
            throw new FormatException("No DriverInfo attached to this class.");
        }

        public static string GetDriverVersion(Type type)
        {
            foreach (var attr in Attribute.GetCustomAttributes(type))
            {
                if (attr is DriverVersionAttribute)
                    return ((DriverVersionAttribute)attr).GetDriverVersion();
            }
            throw new FormatException("No DriverVersion attached to this class.");
        }

        public static string GetDriverName(Type type)
        {
            foreach (var attr in Attribute.GetCustomAttributes(type))
            {
                if (attr is DriverNameAttribute)
                    return ((DriverNameAttribute)attr).GetDriverName();
            }
            throw new FormatException("No DriverName attached to this class.");
        }

        public static string GetFriendlyName(Type type)
        {
            foreach (var attr in Attribute.GetCustomAttributes(type))
            {
                if (attr is FriendlyNameAttribute)
                    return ((FriendlyNameAttribute)attr).GetFriendlyName();
            }
            throw new FormatException("No DriverName attached to this class.");
        }

        public static Guid GetDriverGuid(Type type)
        {
            foreach (var attr in Attribute.GetCustomAttributes(type))
            {
                // The Guid was already parsed when the attribute was built, so this returns a Guid
                // value rather than text.
                if (attr is DriverGuidAttribute)
                    return ((DriverGuidAttribute)attr).GetDriverGuid();
            }
            throw new FormatException("No DriverGuid attached to this class.");
        }
    }
}
