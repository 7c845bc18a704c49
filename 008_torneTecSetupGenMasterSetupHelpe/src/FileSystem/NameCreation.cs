/*
 * A static pass-through that returns DeviceIoControl.Is8dot3Enabled for the given path unchanged,
 * with no logging or exception handling.
 */
using torneTec.SetupGen.Helpers;

namespace torneTec.SetupGen.MasterSetup.Helper.FileSystem
{
      /// <summary>
      ///     Retrieves information about the generated names for the destination installation directory
      /// </summary>
      public static class NameCreation
      {
          /// <summary>
          ///     Check the state of the NTFS filesystem for 8.3 name extension
          /// </summary>
          /// <param name="path"> the path to check</param>
          /// <returns></returns>
          public static bool CheckIs8Dot3Enabled(string path)
          {
              return DeviceIoControl.Is8dot3Enabled(path);
          }
      }
}
