/*
 * Two static wrappers that write a trace log line naming the path and then return the result of
 * the matching Filesystem call, TransformPathString or IsReparsePoint, unchanged. Exceptions from
 * those calls are not caught here, so they reach the caller.
 */
using torneTec.SetupGen.Helpers;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.MasterSetup.Helper.FileSystem
{
    /// <summary>
    ///     Returns transformed path strings
    /// </summary>
    public static class PathTransform
    {
        /// <summary>
        ///     Transforms a path (if system drive or network drive,ie.),
        ///     so following substrings shall not appear in the given path
        /// </summary>
        /// <param name="path">The transformed path string</param>
        /// <returns>empty string or transformed path if requirements apply</returns>
        public static string GetTransformedPath(string path)
        {
            Logger.Instance.LogTraceMessage("Getting transformed path for <" + path + ">");
            return Filesystem.TransformPathString(path);
        }

        /// <summary>
        ///     Check, if a given path is a reparse point
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool GetIsReparsePoint(string path)
        {
            Logger.Instance.LogTraceMessage("Checking reparse point for <" + path + ">");
            return Filesystem.IsReparsePoint(path);
        }
    }
}
