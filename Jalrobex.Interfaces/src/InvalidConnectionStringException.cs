/*
 * An exception type that hands its message straight to the base Exception.
 */
using System;

namespace Jalrobex.Interfaces
{
    public class InvalidConnectionStringException : Exception
    {
        public InvalidConnectionStringException(string message) : base(message) { }
    }
}
