/*
 * Copies every line of a source log after the first lineOffset lines into a newly recreated target
 * file. Empty paths or a missing source make it return without doing anything. Any later failure
 * is swallowed, which can leave the target deleted or only partly written.
 */
using System;
using System.IO;
using System.Linq;
using torneTec.SetupGen.Helpers;

namespace torneTec.SetupGen.MasterSetup.Helper.LogFiles
{
    public static class LogFileDiff
    {
        /// <summary>
        /// For example, a 120-line source with offset 100 gives a target with the last 20 lines. An
        /// offset at or past the line count gives an empty target.
        /// </summary>
        public static void WriteLogfileDifferenceToNewLogfile(string sourceFile, string targetFile, int lineOffset)
        {
            if (string.IsNullOrEmpty(sourceFile))
            {
                return;
            }

            if (string.IsNullOrEmpty(targetFile))
            {
                return;
            }

            if (!File.Exists(sourceFile))
            {
                return;
            }

            if (lineOffset < 0)
            {
                // A negative offset is clamped so the whole file is copied.
                lineOffset = 0;
            }

            try
            {
                if (File.Exists(targetFile))
                {
                    // Clears read-only and similar attributes so that Delete does not fail on
                    // them.
                    File.SetAttributes(targetFile, FileAttributes.Normal);
                    File.Delete(targetFile);
                }

                // The detected encoding is used for the writer, so the target keeps the source's
                // encoding.
                var encoding = torneTec.SetupGen.Helpers.Text.GetEncoding(sourceFile);

                using (var fs = new FileStream(sourceFile, FileMode.Open, FileAccess.Read))
                {
                    using (var sr = new StreamReader(fs, encoding))
                    {
                        using (StreamWriter outputFile = new StreamWriter(targetFile, true, encoding))
                        {
                            // Lines are streamed lazily and written with WriteLine, so every line,
                            // including the last, ends with Environment.NewLine whatever the
                            // source used.
                            foreach (var line in File.ReadLines(sourceFile, encoding).Skip(lineOffset))
                            {
                                outputFile.WriteLine(line);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
