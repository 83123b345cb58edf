/*
 * Exception raised when a connection is missing, offering the standard constructor set.
 */
using System;
using System.Runtime.Serialization;

namespace EvvoMex.Utilities
{
    public class NotConnectedException : Exception
    {
        public NotConnectedException(string message)
            : base(message)
        {

        }

        public NotConnectedException(string message, Exception inner)
            : base(message, inner)
        {

        }

        public NotConnectedException()
        {

        }

        /// <summary>
        /// Lets runtime serialization rebuild the exception, with its message, from
        /// SerializationInfo.
        /// </summary>
        protected NotConnectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }
}
