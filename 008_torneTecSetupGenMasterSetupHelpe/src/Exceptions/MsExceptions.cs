/*
 * Handler with the signature of AppDomain.UnhandledException. It appends a timestamped error entry
 * and the details of the whole exception chain to a log file in the temp folder, then points to
 * that file on standard error.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using torneTec.SetupGen.MasterSetup.Helper.Errors;

namespace torneTec.SetupGen.MasterSetup.Helper.Exceptions
{
    public static class MsExceptions
    {
        public static void HandleUnknownException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            // The torneTecMasterSetup folder is not created here, and StreamWriter fails if it is
            // missing. The file is opened for appending in UTF-8, so earlier entries are kept.
            string fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "torneTecMasterSetup", "torneTec_MasterSetup.log");
            string message = DateTime.Now.ToString(CultureInfo.InvariantCulture) + " ERROR torneTec.SetupGen.MasterSetup: Execution ended with error";

            // Write to log file
            using (TextWriter tw = new StreamWriter(fileName, true, Encoding.UTF8))
            {
                tw.WriteLine(message);
                // Walks from the outermost exception through each InnerException, writing the
                // message, source and stack trace for every level.
                for (; e != null; e = e.InnerException)
                {
                    tw.Write("Error message : ");
                    tw.WriteLine(e.Message);
                    tw.Write("Error source  : ");
                    tw.WriteLine(e.Source);
                    tw.Write("Stack trace   : ");
                    tw.WriteLine(e.StackTrace);
                }
                tw.WriteLine();
                tw.Close();
            }

            // Write to Console.Error
            Console.Error.WriteLine(message);
            Console.Error.WriteLine("See log file \"{0}\" for details", fileName);
        }
    }
}
