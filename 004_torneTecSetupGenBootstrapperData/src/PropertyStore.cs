using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using torneTec.SetupGen.Helpers;
using Tornetec.SetupGen.Logging;


namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    public class PropertyStore
    {
        // we must provide one GlobalProps store at runtime. Currently
        // this is déclared and set by the bootstrapper.class.
        // GlobalProperties will be used by the many other interfaces that
        // just need simple properties and don't need a detailled log/history.
        //
        // We need the GloablPropeties store in a static manner because
        // we have too many classes that need read-only access to
        // this store. We decided it is awkward to pass this store through all these classes as a parameter.
        //
        // We don't use GlobalProperties as a singleton here, because for
        // test purpose we want to be able to create multible propertystores
        // during one setup run.
        private static PropertyStore globalProperties;
        /// <summary>
        /// Any caller can replace the shared store; code reading it sees whichever instance was set
        /// last, or null before it is set.
        /// </summary>
        public static PropertyStore GlobalProperties { get { return globalProperties; } set { globalProperties = value; } }

        // This section should encapsulate the implementation of the property store,
        // so it can later be be replaced by another implementation without changing
        // the interface's semantic.

        // currently the property store is just a simple mapping.
        // this could be replaced by another implementation, if different
        // action should be triggered if some properties change.

        private Dictionary<string, Property> properties = new Dictionary<string, Property>();

        // these are just shortcut method/properties to make things more readable in the sources.

        private ICollection<Property> PropertiesAsCollection
        {
            get
            {
                return properties.Values;
            }
        }
        private Dictionary<string, Property> PropertiesAsDictionary { get { return properties; } }


        public ICollection<string> PropertyNames { get { return properties.Keys; } }
        /// <summary>
        /// Returns all properties as simple name/value pairs
        /// </summary>
        public IDictionary<string, string> Properties
        {
            get
            {
                // A new copy is built on every call, so changes to the returned dictionary do not
                // reach the store.
                IDictionary<string, string> props = new Dictionary<string, string>();
                foreach (Property p in PropertiesAsCollection)
                {
                    props.Add(p.Name, p.Value);
                }
                return props;

            }
        }

        // Returns a collection of all property names with changed values.
        // However, bootstrapper internal props are filtered from the output list
        public ICollection<string> NonBootstrapperAndChangedPropertyNames
        {
            get
            {
                List<string> changedProps = new List<string>();
                foreach (Property p in PropertiesAsCollection)
                {
                    // Internal properties are recognised only by the "_Bs" prefix, and the check
                    // is case-sensitive, so names like "_BSFORCEREPAIR" are not filtered.
                    if (p.HasChanged && !p.Name.StartsWith(PropertyDefaultNames.BootstrapperInternalPropertyNamePrefix))
                    {
                        changedProps.Add(p.Name);
                    }
                }
                return changedProps;
            }
        }

        // Returns all props that are not bootstrapper internal.
        public IDictionary<string, string> NonBootstrapperProperties
        {
            get
            {
                IDictionary<string, string> nonBootstrapperProps = new Dictionary<string, string>();
                foreach (Property p in PropertiesAsCollection)
                {
                    if (!p.Name.StartsWith(PropertyDefaultNames.BootstrapperInternalPropertyNamePrefix))
                    {
                        nonBootstrapperProps.Add(p.Name, p.Value);
                    }
                }
                return nonBootstrapperProps;
            }
        }

        public bool Contains(string name)
        {
            return PropertyNames.Contains(name);
        }

        /// <summary>
        /// Unknown names return null instead of throwing; only a null or empty name throws.
        /// </summary>
        public string this[string name]
        {
            get
            {
                if (string.IsNullOrEmpty(name))
                {
                    throw new ArgumentNullException(nameof(name), "name must not be empty.");
                }

                // like todays MSI
                // notes: Passing an undefined property to the MSI engine is allowed. In this case an empty result string is returned by MsiGetFeatureState. 
                // Therefore we should not throw an exception here.

                if (properties.TryGetValue(name, out Property p))
                {
                    return p.Value;
                }
                else
                {
                    return null;
                }
            }
        }

        public string GetProperty(string name)
        {
            return this[name];
        }

        public void AddProperties(IDictionary<string, string> newProperties)
        {
            foreach (KeyValuePair<string, string> kv in newProperties)
            {
                AddProperty(kv.Key, kv.Value);
            }
        }

        public void AddProperty(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name), "name must not be empty.");
            }
            // Overwriting goes through the Value setter and so marks the property as changed; a
            // first add does not, since the constructor leaves HasChanged false.
            if (properties.TryGetValue(name, out Property p))
            {
                Logger.Instance.LogTraceMessage("Overwrite property: \"{0}\", old value: \"{1}\", new value: \"{2}\"", name, p.Value, value);
                p.Value = value;
                Logger.Instance.LogEmptyLine();
            }
            else
            {
                Logger.Instance.LogTraceMessage("New property: \"{0}\"=\"{1}\"", name, value);
                properties.Add(name, new Property(name, value));
            }
        }
        public void AddDefaultProperty(string name, string value)
        {
            Logger.Instance.LogTraceMessage("Add default property: \"{0}\"=\"{1}\"", name, value);
            AddProperty(name, value);
        }

        public void DeleteProperty(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name), "name must not be empty.");
            }

            // Deleting a missing name is only traced, so repeated deletes are harmless.
            if (properties.TryGetValue(name, out Property p))
            {
                Logger.Instance.LogTraceMessage("Delete property: \"{0}\". Current value: \"{1}\"", name, p.Value);
                properties.Remove(name);
            }
            else
            {
                // just ignore delete of non existing props
                Logger.Instance.LogTraceMessage("Delete of non existing property \"{0}\" ignored.", name);
            }
        }

        // Methods for transforming the property store into one string.
        // As support methods that can be used if some property stuff must be saved to the
        // UserDataStore file.

        /// <summary>
        /// Transform a list of name/value pairs into a single string.
        /// Each pair is stored as: &lt;name&gt;&lt;value&gt; followed by a line break.
        /// Value parts are escaped before they are written.
        /// </summary>
        /// <returns></returns>
        public static string PropertiesToString(IDictionary<string, string> storeProperties)
        {
            Logger.Instance.LogTraceMessage("Saving properties list to string.");

            StringBuilder builder = new StringBuilder();
            try
            {
                // Keys are written unescaped, so a name holding '>' or a line break cannot be read
                // back by PropertiesFromString.
                foreach (KeyValuePair<string, string> kv in storeProperties)
                {
                    builder.Append("<");
                    builder.Append(kv.Key);
                    builder.Append("><");
                    builder.Append(Text.EscapeSaveString(kv.Value));
                    builder.AppendLine(">");
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogErrorMessage("Can't save the properties list: exception \"{0}\".", e);
                // The original exception is logged but not attached to the thrown one.
                throw new InvalidOperationException("Can't save the properties list");
            }
            Logger.Instance.LogTraceMessage("Finished saving properties list to string.");

            return builder.ToString();
        }

        /// <summary>
        /// Transform a given string into a list of name/value pairs. See PropertiesToString for the format
        /// of the input string
        /// </summary>
        /// <param name="propertiesInfoString">A string containing the saved properties</param>
        /// <param name="storePproperties">The new properties from the propertiesInfoString</param>
        /// <returns>If the given properties list was parsed without any error</returns>
        public static bool PropertiesFromString(string propertiesInfoString, out IDictionary<string, string> storePproperties)
        {
            Logger.Instance.LogTraceMessage("Loading properties list from string.");
            // A SortedList is used, so pairs come back ordered by name, not in the order they were
            // saved.
            storePproperties = new SortedList<string, string>();

            bool result = true;
            try
            {
                using (TextReader reader = new StringReader(propertiesInfoString))
                {
                    string line = reader.ReadLine();

                    // The loop stops at the first empty line, so anything after a blank line is
                    // never read; an empty or null-free empty input yields an empty list and true.
                    while (!string.IsNullOrEmpty(line) & result)
                    {
                        // The name needs at least one character and the value may be empty;
                        // neither part may contain '>', which is why values are escaped on save.
                        // Only the first match on a line is used, so trailing text is ignored.
                        Match m = Regex.Match(line, "<(?<Name>[^>]+)><(?<Value>[^>]*)>");
                        if (m.Success)
                        {
                            string name = m.Groups["Name"].Captures[0].ToString();
                            string value = Text.UnescapeSaveString(m.Groups["Value"].Captures[0].ToString());
                            // On a duplicate name the first value wins and later ones are only
                            // traced, not treated as an error.
                            if (!storePproperties.ContainsKey(name))
                            {
                                storePproperties.Add(name, value);
                            }
                            else
                            {
                                string message = string.Format("A property {0} has already been processed.", name);
                                Logger.Instance.LogTraceMessage(message);
                            }
                        }
                        else
                        {
                            Logger.Instance.LogErrorMessage("Error parsing properties list line: \"{0}\".", line);
                            result = false;
                            // A single bad line discards every pair read so far, so callers get
                            // either the whole list or nothing.
                            storePproperties.Clear();
                            break;
                        }

                        line = reader.ReadLine();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.LogFatalMessage("Can't reconstruct properties list. Exception: \"{0}\".", e.Message);
                result = false;
                // Any exception, including a null input string, also ends with an empty list and
                // false rather than propagating.
                storePproperties.Clear();
            }


            Logger.Instance.LogTraceMessage("Finished loading properties from string.");

            return result;
        }
    }
}
