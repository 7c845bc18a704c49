/*
 * Wraps Filesystem.CheckWriteAccess so that any exception becomes a false result plus a warning
 * that names the path and the reason, giving callers a plain yes or no.
 */
using System;
using torneTec.SetupGen.Helpers;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Helper.FileSystem
{
      /// <summary>
      ///     Handling read/write access to files
      /// </summary>
      public class ReadWriteAccess
      {
            /// <summary>
            ///     check write access by modifying the directory's timestamp
            /// </summary>
            /// <param name="path">The path to file</param>
            /// <returns>true or false, depends if write access is allowed</returns>
            public static bool CheckWriteAccess(string path)
            {
                  try
                  {
                        return Filesystem.CheckWriteAccess(path);
                  }
                  catch (Exception e)
                  {
                        // To the caller, a thrown exception and a false result look the same; only
                        // this warning tells them apart.
                        Logger.Instance.LogWarningMessage("No write Access to path '" + path + "'. Reason: " + e.Message);
                        return false;
                  }
            }
      }
}
