namespace Tornetec.Regfree.Utilities
{
    class ManifestArchitectureDefinition
    {
        /// <summary>
        /// Manifest token for certain architecture.
        /// </summary>
        internal const string Msil = "msil";
        /// <summary>
        /// Manifest token for certain architecture.
        /// </summary>
        internal const string X86 = "x86";
        /// <summary>
        /// Manifest token for certain architecture.
        /// </summary>
        internal const string X64 = "amd64";
        /// <summary>
        /// Manifest token for certain architecture.
        /// </summary>
        internal const string Ia64 = "ia64";
        /// <summary>
        /// Manifest token for certain architecture.
        /// </summary>
        internal const string Win32 = "win32";
    }
}
