/*
 * An exception type with only a parameterless constructor, adding no message.
 */
using System;

namespace Jalrobex.Interfaces
{
    public class InvalidModeException : Exception
    {
        public InvalidModeException() { }
    }
}
