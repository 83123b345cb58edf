/*
 * Attaches free text to a class, stored unchecked and read back through GetDescription or
 * AttributeAccess.GetDescription.
 */
using System;

namespace EvvoMex.Utilities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DescriptionAttribute : Attribute
    {
        private readonly string description;

        public DescriptionAttribute(string desc)
        {
            description = desc;
        }

        public string GetDescription()
        {
            return description;
        }
    }
}
