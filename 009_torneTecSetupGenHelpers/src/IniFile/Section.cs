using System;
using System.Collections.Generic;
using System.Linq;

namespace torneTec.SetupGen.Helpers.IniFile
{
    /// <summary>
    /// One [section] of an ini file. A key can hold many values; keys and values keep their order.
    /// Keys are compared without regard to case, as in Windows ini files.
    /// </summary>
    public class Section
    {
        /// <summary>
        /// The keys with their values, in the order the keys were first added.
        /// </summary>
        private readonly List<KeyValuePair<string, IList<string>>> settings = new List<KeyValuePair<string, IList<string>>>();

        /// <summary>
        /// The values by key.
        /// </summary>
        private readonly Dictionary<string, IList<string>> values = new Dictionary<string, IList<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Initializes a new instance of the <see cref="Section"/> class.
        /// </summary>
        /// <param name="name">The section name.</param>
        internal Section(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Gets the section name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets all keys with all their values, in order.
        /// </summary>
        public IEnumerable<KeyValuePair<string, IList<string>>> Settings
        {
            get { return this.settings; }
        }

        /// <summary>
        /// Gets all values of a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The values in order; empty if the key is missing.</returns>
        public IEnumerable<string> AllSettings(string key)
        {
            IList<string> keyValues;
            return this.values.TryGetValue(key, out keyValues) ? keyValues : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Gets the first value of a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The first value, or null if the key is missing.</returns>
        public string Setting(string key)
        {
            IList<string> keyValues;
            return this.values.TryGetValue(key, out keyValues) ? keyValues[0] : null;
        }

        /// <summary>
        /// Checks whether the section holds a key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>true if the key is present.</returns>
        public bool ContainsSetting(string key)
        {
            return this.values.ContainsKey(key);
        }

        /// <summary>
        /// Adds a value to a key; a key that is already there gets one more value.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        internal void AddSetting(string key, string value)
        {
            IList<string> keyValues;
            if (!this.values.TryGetValue(key, out keyValues))
            {
                keyValues = new List<string>();
                this.values.Add(key, keyValues);
                this.settings.Add(new KeyValuePair<string, IList<string>>(key, keyValues));
            }

            keyValues.Add(value);
        }
    }
}
