using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace torneTec.SetupGen.Helpers.Parser
{
    /// <summary>
    /// Conversions for the bootstrapper's saved state: its lists are stored as
    /// "&lt;a&gt;&lt;b&gt;..." lines, values separated by commas, and packed as Unicode bytes.
    /// </summary>
    public static class Parser
    {
        /// <summary>
        /// Starts an escape sequence: the escape character and two hex digits of the character code.
        /// </summary>
        private const char EscapeCharacter = '%';

        /// <summary>
        /// The characters that are escaped: the escape character itself, the field brackets, the
        /// list separator and line breaks.
        /// </summary>
        private const string CharactersToEscape = "%<>,\r\n";

        /// <summary>
        /// Escapes a value so it can be saved as one field of a "&lt;a&gt;&lt;b&gt;" line: the
        /// result holds no '&lt;', '&gt;', ',' and no line break. UnescapeSaveString reverses it.
        /// </summary>
        /// <param name="value">The value; null gives an empty string.</param>
        /// <returns>The escaped value, e.g. "a%3Eb" for "a&gt;b".</returns>
        public static string EscapeSaveString(string value)
        {
            var escaped = new StringBuilder();
            foreach (char c in value ?? string.Empty)
            {
                if (CharactersToEscape.IndexOf(c) < 0)
                {
                    escaped.Append(c);
                }
                else
                {
                    escaped.Append(EscapeCharacter).Append(((int)c).ToString("X2", CultureInfo.InvariantCulture));
                }
            }

            return escaped.ToString();
        }

        /// <summary>
        /// Reverses EscapeSaveString.
        /// </summary>
        /// <param name="value">The escaped value; null gives an empty string.</param>
        /// <returns>The original value.</returns>
        public static string UnescapeSaveString(string value)
        {
            return Regex.Replace(value ?? string.Empty, "%([0-9A-Fa-f]{2})",
                                 m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToString());
        }

        /// <summary>
        /// Gets the UTF-16LE bytes of a text.
        /// </summary>
        /// <param name="value">The text.</param>
        /// <returns>The bytes.</returns>
        public static byte[] ToUnicodeByteArray(string value)
        {
            return Encoding.Unicode.GetBytes(value);
        }

        /// <summary>
        /// Gets the text of UTF-16LE bytes.
        /// </summary>
        /// <param name="data">The bytes.</param>
        /// <param name="count">How many of the bytes, from the start, hold the text.</param>
        /// <returns>The text.</returns>
        public static string FromUnicodeByteArray(byte[] data, int count)
        {
            return Encoding.Unicode.GetString(data, 0, count);
        }
    }
}
