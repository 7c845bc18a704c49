namespace torneTec.SetupGen.Helpers.Repair
{
    /// <summary>
    /// How far a repair of an installed instance may be shortened.
    /// </summary>
    public enum ActionLevel
    {
        /// <summary>
        /// No shortening: the instance is repaired.
        /// </summary>
        Untouched = 0,

        /// <summary>
        /// The repair is skipped; only the reference counts of the selected features are renewed.
        /// </summary>
        OnlyUpdateRefCount = 1
    }
}
