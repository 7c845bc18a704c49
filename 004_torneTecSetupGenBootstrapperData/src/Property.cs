/*
 * Holds one named string value and records whether it was replaced through the public Value
 * setter. The constructor and InitValue write the field directly, so HasChanged stays false for
 * them, and nothing here sets it back to false once the setter has run. Name must be non-empty and
 * is only assigned in the constructor.
 */
using System;
using System.Text.RegularExpressions;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    public class Property
    {
        // this is just a name:value property
        // currently we have no further need to manipulate its Content
        private string name;
        public string Name
        {
            get
            {
                return name;
            }

            private set
            {
                if (value == null || value.Length == 0)
                {
                    throw new ArgumentNullException(nameof(name), "name must not be empty.");
                }

                name = value;
            }
        }

        /// <summary>
        /// Null or empty input throws rather than returning false; any other name is tested against
        /// the shared anchored pattern, so "Temp.Dir" passes while "1abc" fails.
        /// </summary>
        public static bool IsValidPropertyName(string name)
        {
            if (name == null || name.Length == 0)
            {
                throw new ArgumentNullException(nameof(name), "name must not be empty.");
            }

            if (!Regex.IsMatch(name, PropertyConstants.propertyNameOnlyRegex))
            {
                return false;
            }

            return true;
        }

        private string value;

        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
                HasChanged = true;
            }
        }

        /// <summary>
        /// Sets the value without marking the property as changed, unlike the Value setter.
        /// </summary>
        internal void InitValue(string value)
        {
            this.value = value;
        }

        private bool hasChanged;
        public bool HasChanged
        {
            get
            {
                return hasChanged;
            }

            private set
            {
                hasChanged = value;
            }
        }

        public Property(string name, string value)
        {
            Name = name;
            this.value = value;
            HasChanged = false;
        }

        private Property() { }
    }
}
