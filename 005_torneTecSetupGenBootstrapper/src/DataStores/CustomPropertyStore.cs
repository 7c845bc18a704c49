/*
 * Gathers name/value pairs from the MSI custom table CT_Custom_Properties into a string
 * dictionary: the connector constructor has ReadTable call RowRead once per row, and each call
 * adds one entry to Info. Two static helpers turn such a dictionary into one "<Name><Value>" line
 * per entry, passed through Helpers.Compact, and rebuild it through Helpers.Expand and a regex.
 * Failures are logged; the constructor and the save helper throw, while the load helper returns
 * false with an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

using torneTec.SetupGen.Helpers.MsInstallerInterface;
using Tornetec.SetupGen.Logging;
using WindowsInstaller;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Parser;


namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    internal class CustomPropertyStore
    {
        #region accessing members

        public IDictionary<string, string> Info
        {
            get { return m_Info; }
            // The value is cast to Dictionary<string, string>, so any other IDictionary
            // implementation throws InvalidCastException here.
            internal set { m_Info = (Dictionary<string, string>)value; }
        }

        Dictionary<string, string> m_Info = new Dictionary<string, string>();

        #endregion

        #region ctors

        /// <summary>
        /// Leaves Info empty; entries can only come from the Info setter or direct additions.
        /// </summary>
        internal CustomPropertyStore()
        {
        }

        internal CustomPropertyStore(MsInstallerConnector cnMsiDB)
        {   
            if (cnMsiDB == null)
            {
                throw new ArgumentNullException("msiDB", "msiDB must not be null.");
            }

            Logger.Instance.LogTraceMessage("Collecting info properties from custom table CT_Custom_Properties of MSI file \"{0}\".", cnMsiDB.MsiFileInfo.FullName);

            try
            {
                // RowRead receives each record of this SELECT and reads its first two fields as
                // name and value.
                cnMsiDB.ReadTable(MsiContainerConstants.CustomPropertyTableFormat,
                        "SELECT * FROM `CT_Custom_Properties`", null, new MsInstallerConnector.ReadRow(RowRead));
            }
            catch (Exception ex)
            {
                // The error level is set before the failure is wrapped in MsiAccessException, so
                // callers see both the level and the inner exception.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Could not get the cutom properties from MSI file \"{0}\".", cnMsiDB.MsiFileInfo.FullName);
                throw new MsiAccessException("Could not get the cutom properties from MSI file \"" + cnMsiDB.MsiFileInfo.FullName + "\".", ex);
            }

            Logger.Instance.LogTraceMessage("Finished collecting custom properties");
        }

        #endregion

        #region static methods

        internal static string InfoListToString(IDictionary<string, string> infoList)
        {
            Logger.Instance.LogTraceMessage("Saving info list to string.");

            StringBuilder sb = new StringBuilder();

            try
            {
                // For an entry "Color" = "red" this writes "<Color><red>" and a newline; only the
                // value goes through EscapeSaveString, which InfoListFromString reverses with
                // UnescapeSaveString.
                foreach (KeyValuePair<string, string> pair in infoList)
                {
                    sb.Append('<'); // element start
                    sb.Append(pair.Key); // name
                    sb.Append("><"); // tag end / content start
                    sb.Append(Parser.EscapeSaveString(pair.Value)); // value
                    sb.AppendLine(">"); // tag end
                }
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage("Can't save the info list: exception \"{0}\".", ex);
                throw new System.InvalidOperationException("Can't save the info list");
            }

            Logger.Instance.LogTraceMessage("Finished saving info list to string.");

            // The text is compacted, so InfoListFromString must expand it before parsing.
            return Helpers.Compact(sb.ToString());
        }

        internal static bool InfoListFromString(string infoListString, out IDictionary<string, string> infoList)
        {
            Logger.Instance.LogTraceMessage("Loading info list from string.");

            infoList = new Dictionary<string, string>();

            bool isOk = true;

            try
            {
                using (TextReader reader = new StringReader(Helpers.Expand(infoListString)))
                {
                    string line = reader.ReadLine();
                    // Reading stops at the end or at the first empty line, so any lines after a
                    // blank line are ignored.
                    while (line != null && line.Length != 0)
                    {
                        //	<Name><Value>
                        Match match = Regex.Match(line, ("<(?<Name>[^>]+)><(?<Value>[^>]*)>"));
                        // The pattern is not anchored: Name is one or more characters other than
                        // '>', and Value may be empty, so "<Color><>" yields "Color" with an empty
                        // value.
                        if (match.Success)
                        {
                            string name = match.Groups["Name"].Captures[0].ToString();
                            string value = Parser.UnescapeSaveString(match.Groups["Value"].Captures[0].ToString());

                            // A repeated name makes Add throw; the catch below then clears the
                            // list and returns false.
                            infoList.Add(name, value);
                        }
                        else
                        {
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            Logger.Instance.LogErrorMessage("Error parsing info list line: \"{0}\".", line);

                            isOk = false;
                            // The list is cleared so a caller never receives a partly parsed
                            // result.
                            infoList.Clear();
                            break;
                        }

                        line = reader.ReadLine();
                    }//while
                }// using
            }
            catch (Exception ex)
            {
                // Unlike a line that fails to match, this path logs the error without setting the
                // error level.
                Logger.Instance.LogErrorMessage("Can't reconstruct info list. Exception: \"{0}\".", ex.Message);
                isOk = false;
                infoList.Clear();
            }
        
            Logger.Instance.LogTraceMessage("Finished loading info list from string.");

            return isOk;
        }

        #endregion

        #region private methods

        private bool RowRead(Record rowRecord)
        {
            // Record fields are indexed from 1: field 1 is the name, field 2 the value.
            string name = rowRecord[1];
            string value = rowRecord[2];

            // Add throws on a name that is already present.
            Info.Add(name, value);

            Logger.Instance.LogTraceMessage("  name: \"{0}\" value: \"{1}\"", name, value);

            return true;
        }

        #endregion

    }
}
