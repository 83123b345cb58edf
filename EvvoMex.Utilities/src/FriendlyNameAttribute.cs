/*
 * Attaches a display name string to a class, stored unchanged and returned through
 * AttributeAccess.GetFriendlyName.
 */
using System;

namespace EvvoMex.Utilities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class FriendlyNameAttribute : Attribute
    {
        private readonly string friendlyName;

        public FriendlyNameAttribute(string name)
        {
            friendlyName = name;
        }

        public string GetFriendlyName()
        {
            return friendlyName;
        }
    }
}
