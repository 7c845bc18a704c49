using System;
using System.Runtime.Serialization;

namespace torneTec.SetupGen.Bootstrapper.DataStores.Exceptions
{
    /// <summary>
    /// Raised when the feature store cannot be set up from its data; derives from the common data
    /// store error so one handler can catch it.
    /// </summary>
    [Serializable()]
    public class FeatureStoreInitializationException : DatatStoreException
    {
        public FeatureStoreInitializationException() : base() { }
        public FeatureStoreInitializationException(string message) : base(message) { }
        public FeatureStoreInitializationException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        protected FeatureStoreInitializationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
