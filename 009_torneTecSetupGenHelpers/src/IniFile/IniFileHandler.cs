using System.Collections.Generic;
using System.IO;
using System.Text;

namespace torneTec.SetupGen.Helpers.IniFile
{
    /// <summary>
    /// An ini document in memory: [section] lines followed by key=value lines, where a key may
    /// appear many times. ToString and FromString convert it to and from text; lines starting with
    /// ';' are comments.
    /// </summary>
    public class IniFileHandler
    {
        /// <summary>
        /// Initializes a new, empty instance of the <see cref="IniFileHandler"/> class.
        /// </summary>
        public IniFileHandler()
        {
            this.Sections = new SectionCollection();
        }

        /// <summary>
        /// Gets the sections.
        /// </summary>
        public SectionCollection Sections { get; private set; }

        /// <summary>
        /// Gets a section by name.
        /// </summary>
        /// <param name="name">The section name.</param>
        /// <returns>The section, or null if it is missing.</returns>
        public Section GetSection(string name)
        {
            return this.Sections.GetSection(name);
        }

        /// <summary>
        /// Replaces the content with the sections and settings of a text. Keys and values are
        /// trimmed; a value runs to the end of the line and may itself contain '='.
        /// </summary>
        /// <param name="text">The ini text.</param>
        /// <returns>false if a line is neither a section, a setting, a comment nor empty, or a
        /// setting comes before the first section; the other lines are read anyway.</returns>
        public bool FromString(string text)
        {
            this.Sections = new SectionCollection();
            bool wellFormed = true;
            bool inSection = false;
            using (var reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    int equalSign = line.IndexOf('=');
                    if (line.Length == 0 || line[0] == ';')
                    {
                        continue;
                    }
                    else if (line[0] == '[' && line[line.Length - 1] == ']')
                    {
                        this.Sections.AddSection(line.Substring(1, line.Length - 2).Trim());
                        inSection = true;
                    }
                    else if (equalSign > 0 && inSection)
                    {
                        this.Sections.AddSetting(line.Substring(0, equalSign).Trim(), line.Substring(equalSign + 1).Trim());
                    }
                    else
                    {
                        wellFormed = false;
                    }
                }
            }

            return wellFormed;
        }

        /// <summary>
        /// Reads an ini file. The encoding is taken from the byte-order mark; without one the file is
        /// read in the system's ANSI code page, as the Windows ini functions write it.
        /// </summary>
        /// <param name="fileName">The file.</param>
        /// <exception cref="IOException">The file can't be read.</exception>
        /// <exception cref="InvalidDataException">The file holds a line that is no ini line.</exception>
        public void ReadFile(string fileName)
        {
            if (!this.FromString(File.ReadAllText(fileName, Encoding.Default)))
            {
                throw new InvalidDataException("The file \"" + fileName + "\" is not a valid ini file.");
            }
        }

        /// <summary>
        /// Writes all sections as "[name]" lines, each followed by one "key=value" line per value.
        /// </summary>
        /// <returns>The ini text.</returns>
        public override string ToString()
        {
            var text = new StringBuilder();
            foreach (string name in this.Sections)
            {
                Section section = this.Sections.GetSection(name);
                text.Append('[').Append(section.Name).AppendLine("]");
                foreach (KeyValuePair<string, IList<string>> setting in section.Settings)
                {
                    foreach (string value in setting.Value)
                    {
                        text.Append(setting.Key).Append('=').AppendLine(value);
                    }
                }

                text.AppendLine();
            }

            return text.ToString();
        }
    }
}
