/*
 * Reads the argument tokens of an internal bootstrapper action: "-key value" (one token, or "-key"
 * followed by value tokens); a key may repeat. Tokens before the first key (the sub-command) are
 * ignored. Keys are matched without regard to case.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace torneTec.SetupGen.Bootstrapper.ExternalResources
{
    public class CmdArgParser
    {
        private readonly Dictionary<string, ArgValues> m_Args = new Dictionary<string, ArgValues>(StringComparer.OrdinalIgnoreCase);

        public CmdArgParser(string[] tokens)
        {
            ArgValues current = null;
            foreach (string rawToken in tokens)
            {
                string token = rawToken == null ? string.Empty : rawToken.Trim();
                if (token.Length == 0)
                {
                    continue;
                }
                if (token.StartsWith("-"))
                {
                    string key = token.TrimStart('-');
                    string value = null;
                    int blank = key.IndexOf(' ');
                    if (blank > 0)
                    {
                        value = key.Substring(blank + 1).Trim();
                        key = key.Substring(0, blank);
                    }
                    if (!m_Args.TryGetValue(key, out current))
                    {
                        current = new ArgValues();
                        m_Args.Add(key, current);
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        current.Add(value);
                    }
                }
                else if (current != null)
                {
                    current.Add(token);
                }
            }
        }

        /// <summary>
        /// The values of a key, or null when the key was not given. A key given without a value
        /// yields an empty collection whose [0] is null.
        /// </summary>
        public ArgValues this[string key]
        {
            get
            {
                ArgValues values;
                return m_Args.TryGetValue(key, out values) ? values : null;
            }
        }

        public class ArgValues : IEnumerable<string>
        {
            private readonly List<string> m_Values = new List<string>();

            public string this[int index]
            {
                get { return index < m_Values.Count ? m_Values[index] : null; }
            }

            public int Count
            {
                get { return m_Values.Count; }
            }

            internal void Add(string value)
            {
                m_Values.Add(value);
            }

            public IEnumerator<string> GetEnumerator()
            {
                return m_Values.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
