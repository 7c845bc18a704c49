/*
 * Collects which names are requested by which requesters and which names have a source, then
 * reports every requested name that has no source, together with its requesters. AddReference and
 * AddSource fill two dictionaries. The first read of HasInconsistency, CheckResult or the
 * enumerator runs CheckMissingEntries once and caches the outcome, so all additions must come
 * before any of those reads.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Tornetec.Regfree.Utilities.Properties;

namespace Tornetec.Regfree.Utilities
{
    internal class ReferenceChecker : IEnumerable<EntryMapping>
    {
        private readonly string referenceName;
        private readonly string referencerName;

        /// <summary>
        /// Maps each requested name to its requesters in order of addition; a requester added twice
        /// for the same name is listed twice.
        /// </summary>
        private readonly Dictionary<string, List<string>> refrenceMapping = new Dictionary<string, List<string>>();
        /// <summary>
        /// Used as a set of known sources; the values are always null.
        /// </summary>
        private readonly Dictionary<string, object> sources = new Dictionary<string, object>();
        
        /// <summary>
        /// Filled only by CheckMissingEntries: each requested name that has no source, with its
        /// requesters.
        /// </summary>
        private readonly Dictionary<string, List<string>> missingMappings = new Dictionary<string, List<string>>();

        /// <summary>
        /// Null until the check has run; after that it holds the cached result, which is never
        /// recomputed.
        /// </summary>
        private bool? hasInconsistency;

        public ReferenceChecker(string name)
        {
            LineEnding = Resources.DefaultNewLine;
            Name = name;
            referenceName = Resources.SourceReferenceName;
            referencerName = Resources.ReferenceReferenceName;
        }

        public ReferenceChecker(string name, string refrenceName, string referencerName)
        {
            LineEnding = Resources.DefaultNewLine;
            Name = name;
            referenceName = refrenceName;
            this.referencerName = referencerName;
        }

        public string Name { get; private set; }

        public string LineEnding { get; set; }

        public bool HasInconsistency
        {
            get
            {
                if (!this.hasInconsistency.HasValue)
                {
                    this.CheckMissingEntries();
                }

                return this.hasInconsistency.HasValue && this.hasInconsistency.Value;
            }

            private set { this.hasInconsistency = value; }
        }

        public string CheckResult
        {
            get
            {
                // The report is a header line, then a column heading line built from referenceName
                // and referencerName, then one line per missing name and requester, with the
                // missing name passed first and the requester second. With no inconsistency the
                // report is the empty string.
                if (this.HasInconsistency)
                {
                    StringBuilder result = new StringBuilder();
                    result.AppendFormat(Resources.ReferenceCheckHeader, this.Name, this.LineEnding);
                    result.AppendFormat(Resources.ReferenceCheckResultLine, this.referenceName, this.referencerName, this.LineEnding);

                    foreach (var missingMapping in this.missingMappings)
                    {
                        foreach (var item in missingMapping.Value)
                        {
                            result.AppendFormat(Resources.ReferenceCheckResultLine, missingMapping.Key, item, this.LineEnding);
                        }
                    }

                    return result.ToString();
                }

                return string.Empty;
            }
        }

        public void AddReference(string requested, string requestedby)
        {
            // Calls with a null argument are ignored; AddSource likewise ignores null and repeated
            // sources.
            if (requested != null && requestedby != null)
            {
                if (!this.refrenceMapping.ContainsKey(requested))
                {
                    this.refrenceMapping.Add(requested, new List<string>());
                }

                this.refrenceMapping[requested].Add(requestedby);
            }
        }

        public void AddSource(string requested)
        {
            if (requested != null)
            {
                if (!this.sources.ContainsKey(requested))
                {
                    this.sources.Add(requested, null);
                }
            }
        }

        /// <summary>
        /// Enumerates the missing mappings, or an empty map when every requested name has a source.
        /// </summary>
        public IEnumerator<EntryMapping> GetEnumerator()
        {
            if (this.HasInconsistency)
            {
                return new EntryEnumerator(this.missingMappings);
            }

            return new EntryEnumerator(new Dictionary<string, List<string>>());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private void CheckMissingEntries()
        {
            // Starts at false and becomes true at the first requested name with no source. E.g.
            // reference A by X and B by Y, with only source A, gives missing B with requester Y.
            this.HasInconsistency = false;
            foreach (var pair in this.refrenceMapping)
            {
                var key = pair.Key;
                if (!this.sources.ContainsKey(key))
                {
                    this.HasInconsistency = true;
                    if (!this.missingMappings.ContainsKey(key))
                    {
                        this.missingMappings[key] = new List<string>();
                    }

                    foreach (var item in pair.Value)
                    {
                        this.missingMappings[key].Add(item);
                    }
                }
            }
        }
    }
}
