/*
 * Walks upward from a folder and reports whether that folder, or an ancestor below the drive root,
 * holds either of two marker files: a config file under Config or an instance XML under
 * InstallationSet\Info. Any exception during the walk, such as denied access, counts as a found
 * installation.
 */
using System;
using System.IO;

namespace torneTec.SetupGen.MasterSetup.Helper.FileSystem
{
 
      /// <summary>
      ///     Checks the destination folder for other torneTec installations
      /// </summary>
      public static class OtherInstallations
      {
            /// <summary>
            ///     Finds the ds installation in path.
            /// </summary>
            /// <param name="path">The path.</param>
            /// <returns></returns>
            public static bool FindDSInstallationInPath(string path)
            {
                  var foundDs = false;
                  // Created outside the try block, so a null or malformed path throws to the
                  // caller instead of counting as found.
                  var dirInfo = new DirectoryInfo(path);
                  try
                  {
                        var parentInfo = dirInfo;
                        // The root itself is never checked, because the loop stops once Parent is
                        // null: for C:\A\B it checks C:\A\B, then C:\A, and stops at C:\.
                        while (parentInfo?.Parent != null)
                        {
                              parentInfo.Refresh();
                              var fileName1 = System.IO.Path.Combine(parentInfo.FullName, @"Config\tornetec.vs");
                              var fileName2 = System.IO.Path.Combine(parentInfo.FullName,
                                    @"InstallationSet\Info\InstallationSetInstance.xml");
                              if (File.Exists(fileName1) || File.Exists(fileName2))
                              {
                                    foundDs = true;
                                    break;
                              }

                              if (parentInfo.Parent != null) parentInfo = new DirectoryInfo(parentInfo.Parent.FullName);
                        }
                  }
                  catch (Exception)
                  {
                        foundDs = true;
                  }

                  return foundDs;
            }
      }
}
