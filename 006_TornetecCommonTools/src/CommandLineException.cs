using System;

namespace Tornetec.Common.Tools
{
    /// <summary>
    /// Thrown when the command line holds an invalid switch, file name or value.
    /// </summary>
    public class CommandLineException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLineException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public CommandLineException(string message)
            : base(message)
        {
        }
    }
}
