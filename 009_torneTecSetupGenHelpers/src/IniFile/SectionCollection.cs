using System.Collections.Specialized;

namespace torneTec.SetupGen.Helpers.IniFile
{
    /// <summary>
    /// The sections of an ini file in their order. Section names are compared without regard to
    /// case; enumerating the collection yields the section names.
    /// </summary>
    public class SectionCollection : NameObjectCollectionBase
    {
        /// <summary>
        /// The section AddSetting adds to.
        /// </summary>
        private Section currentSection;

        /// <summary>
        /// Adds a section, or takes the existing one of that name, and makes it the section that
        /// AddSetting adds to.
        /// </summary>
        /// <param name="name">The section name.</param>
        /// <returns>The section.</returns>
        public Section AddSection(string name)
        {
            Section section = this.GetSection(name);
            if (section == null)
            {
                section = new Section(name);
                this.BaseAdd(name, section);
            }

            this.currentSection = section;
            return section;
        }

        /// <summary>
        /// Adds a value to a key of the section added last.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void AddSetting(string key, string value)
        {
            this.currentSection.AddSetting(key, value);
        }

        /// <summary>
        /// Gets a section by name.
        /// </summary>
        /// <param name="name">The section name.</param>
        /// <returns>The section, or null if it is missing.</returns>
        public Section GetSection(string name)
        {
            return (Section)this.BaseGet(name);
        }
    }
}
