using System;
using System.Text.RegularExpressions;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// A feature of an MSI package.
    /// </summary>
    public class MsiFeature
    {
        /// <summary>
        /// A GUID at the end of a feature identifier: its 32 hex digits, the groups apart or
        /// joined by '_' or '.', since MSI identifiers hold no '-' (e.g. "F_1234ABCD_..._0123456789AB").
        /// </summary>
        private static readonly Regex EmbeddedGuid = new Regex(@"([0-9A-Fa-f]{8})[_.]?([0-9A-Fa-f]{4})[_.]?([0-9A-Fa-f]{4})[_.]?([0-9A-Fa-f]{4})[_.]?([0-9A-Fa-f]{12})$");

        internal MsiFeature(string featureId, long size)
        {
            FeatureID = featureId;
            Size = size;
        }

        public string FeatureID { get; private set; }

        /// <summary>
        /// Bytes of the files of the feature's components.
        /// </summary>
        public long Size { get; private set; }

        /// <summary>
        /// Extracts the GUID embedded in a feature identifier; false for a feature without one.
        /// </summary>
        public static bool FeatureIdToGuid(string featureId, out Guid guid)
        {
            Match match = EmbeddedGuid.Match(featureId ?? string.Empty);
            if (!match.Success)
            {
                guid = Guid.Empty;
                return false;
            }
            return Guid.TryParseExact(string.Concat(match.Groups[1], match.Groups[2], match.Groups[3], match.Groups[4], match.Groups[5]), "N", out guid);
        }
    }
}
