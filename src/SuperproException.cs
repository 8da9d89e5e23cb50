/*
 * An exception type thrown when a protection-key driver call returns a non-success status; it adds
 * no state and passes the message, inner exception or serialization data to the base Exception
 * constructors.
 */
using System;
using System.Runtime.InteropServices;

namespace SuperProInterface
{
    [Serializable, ComVisible(true)]
    public class SuperproException : Exception
    {
        public SuperproException()
        {
            
        }

        public SuperproException(String message) : base(message)
        {
        }

        /// <summary>
        /// Deserialization uses this constructor to rebuild the exception, which the Serializable
        /// attribute above depends on.
        /// </summary>
        protected SuperproException( System.Runtime.Serialization.SerializationInfo info,  System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
        {
        }

        public SuperproException(String message,  Exception innerException)
        : base(message, innerException)
        {
        }
    }
}
