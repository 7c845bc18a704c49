using System;
using System.Runtime.Serialization;

namespace torneTec.SetupGen.Bootstrapper.DataStores.Exceptions
{
    /// <summary>
    /// Common base of the data store errors, so callers can catch all of them with one handler or
    /// tell them apart by subtype.
    /// </summary>
    [Serializable()]
    public class DatatStoreException : System.Exception
    {
        public DatatStoreException() : base() { }
        public DatatStoreException(string message) : base(message) { }
        public DatatStoreException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        protected DatatStoreException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
