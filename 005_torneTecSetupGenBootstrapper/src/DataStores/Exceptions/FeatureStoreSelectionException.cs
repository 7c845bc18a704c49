using System;
using System.Runtime.Serialization;

namespace torneTec.SetupGen.Bootstrapper.DataStores.Exceptions
{
    /// <summary>
    /// Raised when selecting features in the feature store fails; derives from the common data
    /// store error so one handler can catch it.
    /// </summary>
    [Serializable()]
    public class FeatureStoreSelectionException : DatatStoreException
    {
        public FeatureStoreSelectionException() : base() { }
        public FeatureStoreSelectionException(string message) : base(message) { }
        public FeatureStoreSelectionException(string message, System.Exception inner) : base(message, inner) { }

        // A constructor is needed for serialization when an
        // exception propagates from a remoting server to the client. 
        protected FeatureStoreSelectionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
