using System;
using System.Runtime.Serialization;

namespace torneTec.SetupGen.Bootstrapper.DataStores.Exceptions
{
    /// <summary>
    /// Raised when the key store cannot be set up from its data; derives from the common data store
    /// error so one handler can catch it.
    /// </summary>
    [Serializable()]
    public class KeyStoreInitializationException : DatatStoreException
    {
        public KeyStoreInitializationException() : base() { }
        public KeyStoreInitializationException(string message) : base(message) { }
        public KeyStoreInitializationException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        protected KeyStoreInitializationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
