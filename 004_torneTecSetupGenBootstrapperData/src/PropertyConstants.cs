namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Whenever we parse anything against a property name, we should use the same regex, so we don't have to do compatibility sessions between existing properties and properties in our registry.
    /// </summary>
    public static class PropertyConstants
    {
        /// <summary>
        /// Anchored form for checking a whole string, e.g. "Install_Dir.2" passes and "2Dir" fails.
        /// </summary>
        public const string propertyNameOnlyRegex = "^[A-Za-z_][A-Za-z0-9._]*$";
        /// <summary>
        /// Unanchored form of the same pattern, for finding names inside longer text.
        /// </summary>
        public const string propertyNameRegex = @"[A-Za-z_][A-Za-z0-9._]*";
    }
}
