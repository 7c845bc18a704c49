namespace Tornetec.Regfree.Utilities
{
    /// <summary>
    /// One resource of a binary as listed by <see cref="RessourceEnumerator" />: its name, its type
    /// (enum name or text) and its language.
    /// </summary>
    internal class NativeRessource
    {
        public string Name { get; set; }

        public string RessourceType { get; set; }

        public ushort Language { get; set; }
    }
}
