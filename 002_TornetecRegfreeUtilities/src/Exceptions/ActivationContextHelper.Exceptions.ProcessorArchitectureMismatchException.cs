using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Tornetec.Regfree.Utilities.Exceptions
{
    /// <summary>
    /// Represents information about an exception thrown when execution aspects runs in a 32/64-bit Windows
    /// environment
    /// </summary>
    public class ProcessorArchitectureMismatchException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessorArchitectureMismatchException"/> class.
        /// </summary>
        public ProcessorArchitectureMismatchException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessorArchitectureMismatchException"/> class that has
        /// a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public ProcessorArchitectureMismatchException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessorArchitectureMismatchException"/> class with a
        /// formatted error message.
        /// </summary>
        /// <param name="format">The error message that explains the reason for the exception</param>
        /// <param name="args">The arguments that explains the reason for the exception.</param>
        public ProcessorArchitectureMismatchException(string format, params object[] args) : base(string.Format(format, args))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessorArchitectureMismatchException"/> class with a specified error
        /// message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing
        /// in Visual Basic) if no inner exception is specified.</param>
        public ProcessorArchitectureMismatchException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessorArchitectureMismatchException"/> class with a formatted error
        /// message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="format">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing
        /// in Visual Basic) if no inner exception is specified.</param>
        /// <param name="args">The arguments that explains the reason for the exception.</param>
        public ProcessorArchitectureMismatchException(string format, Exception innerException, params object[] args) :
            base(string.Format(format, args), innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:Tornetec.Regfree.Utilities.Exceptions.ProcessorArchitectureMismatchException" /> class with
        /// serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized
        /// object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that holds the contextual
        /// information about the source or destination.</param>
        protected ProcessorArchitectureMismatchException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
