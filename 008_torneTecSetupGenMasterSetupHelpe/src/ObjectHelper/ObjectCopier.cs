/*
 * Makes a deep copy of an object by writing it with a DataContractSerializer into a memory stream
 * and reading it straight back. Failures do not propagate: they raise the shared DsErrorState
 * error count, log the message and stack trace, and yield null, so callers must check the result.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using torneTec.SetupGen.MasterSetup.Helper.Errors;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Helper.ObjectHelper
{
    /// <summary>
    /// Provides a method for performing a deep copy of an object.
    /// Data contract serialization is used to perform the copy.
    /// </summary>
    public static class ObjectCopier
    {
        /// <summary>
        /// Perform a deep Copy of the object.
        /// Object must be Serializable.
        /// </summary>
        /// <typeparam name="T">The type of object being copied.</typeparam>
        /// <param name="source">The object instance to copy.</param>
        /// <returns>The copied object.</returns>
        public static T CloneClass<T>(T source) where T : class
        {
            //First we create a DataContractSerializer instance. 
            try
            {
                // The serializer is built for the declared type T on every call. T and everything
                // it references must be serializable by the data contract serializer, or the write
                // fails and the catch below handles it.
                DataContractSerializer ser = new DataContractSerializer(typeof(T));

                //Here's where the magic happens, first we create the stream for our objects 
                using (MemoryStream stream = new MemoryStream())
                {
                    //Then we serialize it
                    ser.WriteObject(stream, source);

                    //Rewind the stream before reading it back
                    stream.Position = 0;

                    //.. this is where deserialize occurs
                    return (T)ser.ReadObject(stream);
                }
            }
            catch (Exception exception)
            {
                DsErrorState.IncrementErrorCount();
                Logger.Instance.LogErrorMessage("Could not clone entity data! Reason: <" + exception.Message + ">");
                Logger.Instance.LogErrorMessage("Could not clone entity data! Trace: <" + exception.StackTrace + ">");
                // default(T) is null here because T is constrained to a class.
                return default(T);
            }
        }
    }
}
