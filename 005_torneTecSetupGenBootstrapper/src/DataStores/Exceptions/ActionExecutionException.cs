using System;
using System.Runtime.Serialization;

namespace torneTec.SetupGen.Bootstrapper.DataStores.Exceptions
{
    /// <summary>
    /// Raised when executing a setup action fails; it is a kind of data store error, so callers can
    /// catch it through the common base type.
    /// </summary>
    [Serializable()]
    public class ActionExecutionException : DatatStoreException
    {
        public ActionExecutionException() : base() { }
        public ActionExecutionException(string message) : base(message) { }
        public ActionExecutionException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        protected ActionExecutionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
