/*
 * Defines BootstrapperException, an exception type with the usual four constructors including the
 * serialization one. Also defines BsExceptions.HandleUnknownException, whose signature fits
 * AppDomain.UnhandledException. The handler appends the whole exception chain to
 * torneTecInstaller.log in a folder under the temp directory, then writes a short notice with the
 * log path to standard error.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace torneTec.SetupGen.Bootstrapper.Exceptions
{
    [Serializable]
    public class BootstrapperException : Exception
    {
        public BootstrapperException()
            : base()
        {

        }

        public BootstrapperException(string message)
            : base(message)
        {
        }

        public BootstrapperException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor, which lets the [Serializable] type be rebuilt from
        /// SerializationInfo.
        /// </summary>
        protected BootstrapperException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
    #region Methods

    public static class BsExceptions
    {
        /// <summary>
        /// Handles an unexpected exception.
        /// </summary>
        /// <remarks>This Method is called whenever an exception is not handled somewhere else</remarks>
        public static void HandleUnknownException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception ex = (Exception)args.ExceptionObject;
            // Path.Combine does not create the torneTecInstaller folder, so it is created
            // here before StreamWriter opens the log file.
            string sLogFile = Path.Combine(Path.GetTempPath(), "torneTecInstaller", "torneTecInstaller.log");
            Directory.CreateDirectory(Path.GetDirectoryName(sLogFile));

            // Invariant culture keeps the timestamp format the same whatever the machine's
            // regional settings.
            string sMessage = DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture)
                + " ERROR torneTec.SetupGen.BootStrapper: Execution ended with error";

            // Opened with append set to true, so each failure adds to the same log file instead of
            // replacing it.
            using (TextWriter tw = new StreamWriter(sLogFile, true, Encoding.UTF8))
            {
                tw.WriteLine(sMessage);
                // Walks the InnerException chain from the outermost exception inward, writing
                // message, source and stack trace for each level.
                while (ex != null)
                {
                    tw.Write("Error message : ");
                    tw.WriteLine(ex.Message);
                    tw.Write("Error source  : ");
                    tw.WriteLine(ex.Source);
                    tw.Write("Stack trace   : ");
                    tw.WriteLine(ex.StackTrace);
                    ex = ex.InnerException;
                }
                tw.WriteLine();
                tw.Close();
            }

            Console.Error.WriteLine(sMessage);
            Console.Error.WriteLine("See log file \"{0}\" for details", sLogFile);
        }


        #endregion
    }
}
