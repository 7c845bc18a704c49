/*
 * Loads name/value pairs from the MSI custom table CT_BS_Info into a dictionary, and converts such
 * dictionaries to and from a line-based text form. The constructor hands ReadInfoRow to the
 * connector's ReadTable as the row callback, and that callback is what fills Info.
 * InfoListToString writes one "<name><escaped value>" line per entry and compacts the result,
 * while InfoListFromString expands the text and parses it back with a regex. Failures while
 * reading the table, saving, or parsing a line set ErrorState.PreMsiErrorLevel_3 to -100.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using torneTec.SetupGen.Helpers.Parser;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Bootstrapper.ErrorStates;

using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    // -----------------------------------------------------------------------------
    // The info store stores common status information about the current setup
    // in a dictionary.
    // -----------------------------------------------------------------------------
    internal class InfoStore
    {
        // -------------------------------------------------------------------------
        // information list as dictionary
        // -------------------------------------------------------------------------
        private Dictionary<string, string> m_Info = new Dictionary<string, string>();
        public IDictionary<string, string> Info
        {
            get
            {
                return m_Info;
            }
            internal set
            {
                // The cast means the setter throws InvalidCastException for any IDictionary that
                // is not a Dictionary<string, string>.
                m_Info = (Dictionary<string, string>)value;
            }
        }

        // -------------------------------------------------------------------------
        // Create an info store object from the info table of the MSI file.
        // -------------------------------------------------------------------------
        internal InfoStore(MsInstallerConnector cnMsiDB)
        {
            // creator of dictionary entries
            MsInstallerConnector.ReadRow readEntry = new MsInstallerConnector.ReadRow(this.ReadInfoRow);

            if (cnMsiDB == null)
            {
                throw new ArgumentNullException("msiDB", "msiDB must not be null.");
            }

            Logger.Instance.LogTraceMessage("Collecting info properties from custom table CT_BS_Info of MSI file \"{0}\".", cnMsiDB.MsiFileInfo.FullName);
            try
            {
                // readEntry wraps ReadInfoRow, so each row this query yields is added to Info
                // through that callback.
                cnMsiDB.ReadTable(MsiContainerConstants.BSInfoCustomTableFormat, "SELECT * FROM `CT_BS_Info`", null, readEntry);
            }
            catch (Exception e)
            {
                // Any failure while reading the table is logged and rethrown as MsiAccessException
                // with the original exception as the inner one.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Could not get the info properties from MSI file \"" + cnMsiDB.MsiFileInfo.FullName + "\".");
                throw new MsiAccessException("Could not get the info properties from MSI file \"" + cnMsiDB.MsiFileInfo.FullName + "\".", e);
            }
            Logger.Instance.LogTraceMessage("Finished collecting info properties");
        }

        // -------------------------------------------------------------------------
        // For test purposes
        // -------------------------------------------------------------------------
        internal InfoStore()
        {
        }

        // -------------------------------------------------------------------------
        // save the info entries to a string
        // -------------------------------------------------------------------------
        internal static string InfoListToString(IDictionary<string, string> infoList)
        {
            Logger.Instance.LogTraceMessage("Saving info list to string.");
            StringBuilder sb = new StringBuilder();
            try
            {
                // A null infoList fails here and is reported as InvalidOperationException by the
                // catch below.
                foreach (KeyValuePair<string, string> entry in infoList)
                {
                    sb.Append("<");
                    sb.Append(entry.Key);
                    sb.Append("><");
                    // Only the value is escaped, because the reader's pattern ends the value at
                    // the first '>'. Keys are written as is, and the reader accepts a key only if
                    // it has one or more characters other than '>'. For example, key Version with
                    // value 1.0 gives the line "<Version><1.0>".
                    sb.Append(Parser.EscapeSaveString(entry.Value));
                    sb.AppendLine(">");
                }
            }
            catch (Exception e)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't save the info list: exception \"{0}\".", e);
                throw new InvalidOperationException("Can't save the info list");
            }
            Logger.Instance.LogTraceMessage("Finished saving info list to string.");
            // The output is compacted, so InfoListFromString must apply Helpers.Expand before
            // parsing.
            return Helpers.Compact(sb.ToString());
        }

        // -------------------------------------------------------------------------
        // Restoring the list from string
        // -------------------------------------------------------------------------
        internal static bool InfoListFromString(string infoListString, out IDictionary<string, string> infoList)
        {
            Logger.Instance.LogTraceMessage("Loading info list from string.");
            // infoList is always assigned a fresh dictionary, so callers get an empty one rather
            // than null on failure.
            infoList = new Dictionary<string, string>();
            bool retValue = true;
            try
            {
                using (TextReader reader = new StringReader(Helpers.Expand(infoListString)))
                {
                    string line = reader.ReadLine();
                    // Parsing stops at the end of the text or at the first empty line, and any
                    // lines after a blank line are ignored.
                    while (!string.IsNullOrEmpty(line) && retValue)
                    {
                        // The pattern is not anchored, so the first "<name><value>" found anywhere
                        // in the line counts. The value may be empty: "<A><>" yields A mapped to
                        // "".
                        Match matching = Regex.Match(line, "<(?<Name>[^>]+)><(?<Value>[^>]*)>");
                        if (matching.Success)
                        {
                            string name = matching.Groups["Name"].Captures[0].ToString();
                            string value = Parser.UnescapeSaveString(matching.Groups["Value"].Captures[0].ToString());

                            // The first occurrence of a name wins, and later duplicates are only
                            // logged.
                            if (!infoList.ContainsKey(name))
                            {
                                infoList.Add(name, value);
                            }
                            else
                            {
                                string msg = "Duplicate info " + name + " defined in bootstrapper.data.";
                                Logger.Instance.LogTraceMessage(msg);
                            }
                        }
                        else
                        {
                            // A single unparsable line discards everything already read and makes
                            // the method return false.
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            Logger.Instance.LogErrorMessage("Error parsing info list line: \"{0}\".", line);
                            retValue = false;
                            infoList.Clear();
                            break;
                        }

                        line = reader.ReadLine();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions, for example from Expand or UnescapeSaveString, also clear the list
                // and return false, but unlike a parse failure they leave the error level
                // unchanged.
                Logger.Instance.LogErrorMessage("Can't reconstruct info list. Exception: \"{0}\".", e.Message);
                retValue = false;
                infoList.Clear();
            }
            Logger.Instance.LogTraceMessage("Finished loading info list from string.");
            return retValue;
        }

        // -------------------------------------------------------------------------
        // adds one row of the info table to the dictionary
        // -------------------------------------------------------------------------
        private bool ReadInfoRow(WindowsInstaller.Record rowRecord)
        {
            // Windows Installer record fields are 1-based, so these are the table's first two
            // columns. Info.Add throws on a repeated name, unlike InfoListFromString, which skips
            // duplicates.
            string name = rowRecord[1];
            string value = rowRecord[2];
            Info.Add(name, value);
            Logger.Instance.LogTraceMessage("  name: \"{0}\" value: \"{1}\"", name, value);
            return true;
        }
    }
}
