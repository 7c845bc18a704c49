/*
 * Exposes one static check that passes the path to Filesystem.CheckFileWithThisName and returns
 * its result unchanged.
 */
using torneTec.SetupGen.Helpers;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Helper.FileSystem
{
      public class PathFileName
      {
            /// <summary>
            ///     Check if a given path contains a file name
            /// </summary>
            /// <param name="path">The path to the file</param>
            /// <returns>True or False</returns>
            public static bool HasFileWithThisName(string path)
            {
                  return Filesystem.CheckFileWithThisName(path);
            }
            
      }
}
