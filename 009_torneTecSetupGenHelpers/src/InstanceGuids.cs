using System;
using System.Collections.Generic;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// The instance digit of product codes: the last hex digit of a GUID numbers the instance of a
    /// product ('0' is the default instance, '1' to 'F' further instances).
    /// </summary>
    public static class InstanceGuids
    {
        private const string HexDigits = "0123456789ABCDEF";

        /// <summary>
        /// Gets the last hex digit of a GUID given with or without braces.
        /// </summary>
        /// <param name="guid">The GUID text, e.g. "{12345678-...-ABCDEF012340}".</param>
        /// <returns>The instance digit as written, or '\0' if the text ends without a hex digit
        /// (null, empty, not a GUID).</returns>
        public static char GetLastDigit(string guid)
        {
            int index = LastDigitIndex(guid);
            return index < 0 ? '\0' : guid[index];
        }

        /// <summary>
        /// Replaces the last hex digit of a GUID text; braces and letter case stay as they are.
        /// </summary>
        /// <param name="guid">The GUID text, e.g. "{...A0}".</param>
        /// <param name="digit">The new instance digit, e.g. '3'.</param>
        /// <returns>The GUID text with the new digit, e.g. "{...A3}"; a text without a hex digit
        /// is returned unchanged.</returns>
        public static string ReplaceLastDigit(string guid, char digit)
        {
            int index = LastDigitIndex(guid);
            if (index < 0)
            {
                return guid;
            }

            return guid.Substring(0, index) + digit + guid.Substring(index + 1);
        }

        /// <summary>
        /// Creates the 16 instance variants (last digit 0 to F) of a main product code.
        /// </summary>
        /// <param name="mainProductCode">The main product code.</param>
        /// <returns>The product codes of instance 0 to 15, in this order.</returns>
        public static List<Guid> CreateInstanceProductCodeGuids(Guid mainProductCode)
        {
            List<Guid> instanceGuids = new List<Guid>();
            string code = mainProductCode.ToString("D");
            foreach (char digit in HexDigits)
            {
                instanceGuids.Add(new Guid(ReplaceLastDigit(code, digit)));
            }

            return instanceGuids;
        }

        /// <summary>
        /// Position of the last character before the closing brace/blanks, if it is a hex digit.
        /// </summary>
        private static int LastDigitIndex(string guid)
        {
            if (guid == null)
            {
                return -1;
            }

            string trimmed = guid.TrimEnd('}', ' ');
            int index = trimmed.Length - 1;
            if (index < 0 || HexDigits.IndexOf(char.ToUpperInvariant(trimmed[index])) < 0)
            {
                return -1;
            }

            return index;
        }
    }
}
