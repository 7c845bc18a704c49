using System;
using System.Text;

namespace torneTec.SetupGen.Helpers.MsiGuid
{
    /// <summary>
    /// GUID helpers for Windows Installer codes (product, package and feature GUIDs).
    /// </summary>
    public static class MsiGuid
    {
        /// <summary>
        /// Checks whether a text is a GUID, with or without braces.
        /// </summary>
        /// <param name="text">The text to check, e.g. "{12345678-ABCD-EF01-2345-6789ABCDEF01}".</param>
        /// <param name="guid">The GUID, or Guid.Empty if the text is none.</param>
        /// <returns>true if the text is a GUID.</returns>
        public static bool IsGuid(string text, out Guid guid)
        {
            return Guid.TryParse(text, out guid);
        }

        /// <summary>
        /// Gets the compressed (packed) form of a GUID that Windows Installer uses as registry key
        /// name, e.g. under HKLM\SOFTWARE\Classes\Installer\Products: the first three groups are
        /// reversed, and the two hex digits of each of the last eight bytes are swapped.
        /// {12345678-ABCD-EF01-2345-6789ABCDEF01} becomes 87654321DCBA10FE32547698BADCFE10.
        /// </summary>
        /// <param name="guid">The GUID text, with or without braces.</param>
        /// <returns>The 32 upper-case hex digits of the compressed GUID.</returns>
        /// <exception cref="FormatException">The text is no GUID.</exception>
        public static string GetCompressedGUID(string guid)
        {
            string digits = new Guid(guid).ToString("N").ToUpperInvariant();
            var compressed = new StringBuilder(32);
            Reverse(compressed, digits, 0, 8);
            Reverse(compressed, digits, 8, 4);
            Reverse(compressed, digits, 12, 4);
            for (int i = 16; i < 32; i += 2)
            {
                Reverse(compressed, digits, i, 2);
            }

            return compressed.ToString();
        }

        /// <summary>
        /// Appends a part of a text in reverse order.
        /// </summary>
        /// <param name="target">The builder to append to.</param>
        /// <param name="text">The text.</param>
        /// <param name="start">Start of the part.</param>
        /// <param name="length">Length of the part.</param>
        private static void Reverse(StringBuilder target, string text, int start, int length)
        {
            for (int i = start + length - 1; i >= start; i--)
            {
                target.Append(text[i]);
            }
        }
    }
}
