using System.IO;
using System.Text;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Text helpers: file encodings and the escaping of saved values.
    /// </summary>
    public static class Text
    {
        /// <summary>
        /// Tries to detect the encoding of a file based on the first four bytes (the byte-order
        /// mark). A file with no known mark, including UTF-8 without one, is reported as ASCII.
        /// </summary>
        /// <param name="filename">The file for which to detect the encoding.</param>
        /// <returns>The detected encoding.</returns>
        public static Encoding GetEncoding(string filename)
        {
            // Read the BOM
            var bom = new byte[4];
            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                file.Read(bom, 0, 4);
            }

            // Analyze the BOM
            if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76) return Encoding.UTF7;
            if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf) return Encoding.UTF8;
            if (bom[0] == 0xff && bom[1] == 0xfe && bom[2] == 0 && bom[3] == 0) return Encoding.UTF32; //UTF-32LE
            if (bom[0] == 0xff && bom[1] == 0xfe) return Encoding.Unicode; //UTF-16LE
            if (bom[0] == 0xfe && bom[1] == 0xff) return Encoding.BigEndianUnicode; //UTF-16BE
            if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff) return new UTF32Encoding(true, true); //UTF-32BE
            return Encoding.ASCII;
        }

        /// <summary>
        /// Escapes a value for one "&lt;name&gt;&lt;value&gt;" line; see Parser.EscapeSaveString.
        /// </summary>
        /// <param name="value">The value; null gives an empty string.</param>
        /// <returns>The escaped value.</returns>
        public static string EscapeSaveString(string value)
        {
            return Parser.Parser.EscapeSaveString(value);
        }

        /// <summary>
        /// Reverses EscapeSaveString.
        /// </summary>
        /// <param name="value">The escaped value.</param>
        /// <returns>The original value.</returns>
        public static string UnescapeSaveString(string value)
        {
            return Parser.Parser.UnescapeSaveString(value);
        }
    }
}
