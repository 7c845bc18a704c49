using System;
using System.Globalization;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// A version number in the form "major.minor.build[.revision]" as Windows Installer uses it
    /// (ProductVersion, ARP DisplayVersion) and as the OS reports it. Missing parts count as 0.
    /// </summary>
    public class MsiVersion : IComparable<MsiVersion>
    {
        private readonly int[] parts = new int[4];

        /// <summary>
        /// Parses a dotted version string.
        /// </summary>
        /// <param name="version">The version, e.g. "10.0.19045" or "7.5.0.1234".</param>
        /// <exception cref="ArgumentNullException">version is null.</exception>
        /// <exception cref="FormatException">A part is not a number, or there are more than four parts.</exception>
        public MsiVersion(string version)
        {
            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            string[] texts = version.Trim().Split('.');
            if (texts.Length > parts.Length)
            {
                throw new FormatException("Invalid version \"" + version + "\": more than four parts.");
            }

            for (int i = 0; i < texts.Length; i++)
            {
                parts[i] = int.Parse(texts[i], NumberStyles.None, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The first part.
        /// </summary>
        public int MajorVersion
        {
            get { return parts[0]; }
        }

        /// <summary>
        /// The second part.
        /// </summary>
        public int MinorVersion
        {
            get { return parts[1]; }
        }

        /// <summary>
        /// The third part.
        /// </summary>
        public int BuildNumber
        {
            get { return parts[2]; }
        }

        /// <summary>
        /// The fourth part.
        /// </summary>
        public int RevisionNumber
        {
            get { return parts[3]; }
        }

        /// <summary>
        /// Compares part by part, numerically.
        /// </summary>
        /// <param name="other">The version to compare with; null counts as lower.</param>
        /// <returns>Less than 0 if this version is lower, 0 if equal, more than 0 if higher.</returns>
        public int CompareTo(MsiVersion other)
        {
            if (other == null)
            {
                return 1;
            }

            for (int i = 0; i < parts.Length; i++)
            {
                int result = parts[i].CompareTo(other.parts[i]);
                if (result != 0)
                {
                    return result;
                }
            }

            return 0;
        }

        /// <summary>
        /// The version as "major.minor.build.revision".
        /// </summary>
        public override string ToString()
        {
            return string.Join(".", parts);
        }
    }
}
