using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using Tornetec.SetupGen.Logging;
using Microsoft.Win32;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Replaces bracketed placeholders in setup text with values from properties, feature states,
    /// environment, registry or file system, repeating until none is left.
    /// </summary>
    public static class VariablePattern
    {
        /// <summary>
        /// Null or empty input yields an empty string, never null.
        /// </summary>
        public static string ReplaceVariables(String source)
        {
            if (String.IsNullOrEmpty(source))
            {
                return String.Empty;
            }
            StringBuilder result = new StringBuilder(source);
            bool foundMatch;
            // substitute as long as a [@...] pattern is found
            do
            {
                foundMatch = false;
                // The lazy prefix and the pattern that excludes brackets pick the first innermost
                // placeholder, so "[a[b]]" resolves "[b]" first. The greedy postfix swallows the
                // rest, so there is at most one match per pass.
                foreach (Match m in Regex.Matches(result.ToString(), "(?<Prefix>.*?)\\[(?<ReplType>[%&?$#]?)(?<ReplPattern>[^\\]\\[]+)\\](?<Postfix>.*)", RegexOptions.Singleline))
                {
                    foundMatch = true;
                    String prefix = m.Groups["Prefix"].Captures[0].ToString();
                    String replType = m.Groups["ReplType"].Captures[0].ToString();
                    String replacePattern = m.Groups["ReplPattern"].Captures[0].ToString();
                    String postfix = m.Groups["Postfix"].Captures[0].ToString();
                    String replacedVariable;
                    try
                    {
                        replacedVariable = Replace(replType, replacePattern);
                    }
                    catch (Exception ex)
                    {
                        // The error level is set before rethrowing, so callers see both the
                        // failure state and the exception.
                        ErrorState.GuiMsiErrorLevel_6 = -100000;
                        Logger.Instance.LogErrorMessage("Variable replace: can't replace pattern \"{0}\" of type \"{1}\", exception: \"{2}\"", replacePattern, replType, ex.Message);
                        throw;
                    }
                    // If the replacement contains the placeholder itself, substituting would never
                    // end; the loop stops and leaves the text as it is.
                    if (!replacedVariable.Contains("[" + replType + replacePattern + "]"))
                    {
                        // The text is rebuilt from the parts around the match, and the outer loop
                        // then searches the new text again from its start.
                        result.Length = 0;
                        result.Append(prefix).Append(replacedVariable).Append(postfix);
                    }
                    else
                    {
                        // probably an exe configuration variable (e.g. AppSettingsUrlMap)
                        // does not seem like an error but nothing can be done either => continue parsing
                        foundMatch = false;
                    }
                }
            } while (foundMatch);
            Logger.Instance.LogTraceMessage("Replaced variables in string \"{0}\", result: \"{1}\"", source, result.ToString());
            return result.ToString();
        }

        /// <summary>
        /// Resolves one placeholder. An empty type means a property; any other single character
        /// picks the source, and an unknown character gives an empty string.
        /// </summary>
        private static String Replace(String typeStr, String pattern)
        {
            // check parameters
            if (1 < typeStr.Length)
            {
                // The regex allows at most one type character, so this guards only direct calls.
                throw new ArgumentException("type (\"" + typeStr + "\") must not be longer than one character.", "type");
            }
            if (pattern == null)
            {
                throw new ArgumentNullException("pattern", "pattern must not be null.");
            }
            // simple optimization
            if (pattern.Length == 0)
            {
                return String.Empty;
            }
            // convert to char for simplified switch
            char type = (typeStr.Length == 1) ? type = typeStr[0] : type = '\0';
            string replacedVariable;
            switch (type)
            {
                case '\0': // property
                    replacedVariable = ReplaceProperty(pattern);
                    break;
                case '&': // feature installation state
                    replacedVariable = ReplaceFeatureInstallState(pattern);
                    break;
                case '?': // feature installation state changed
                    replacedVariable = ReplaceFeatureInstallStateChanged(pattern);
                    break;
                case '%': // environment variable
                    replacedVariable = ReplaceEnvironmentVariable(pattern);
                    break;
                case '$': // registry key
                    replacedVariable = ReplaceRegistryKey(pattern);
                    break;
                case '#': // folder or file
                    replacedVariable = ReplaceFolderOrFile(pattern);
                    break;
                default:
                    Logger.Instance.LogWarningMessage("Variable replace: ignoring unknown type \"{0}\".", type);
                    replacedVariable = String.Empty;
                    break;
            }
            // The type is put back into the bracket form so the result can be compared with the
            // placeholder that produced it.
            string replType = typeStr.Equals('\0'.ToString()) ? String.Empty : typeStr;
            string fullPattern = System.String.Format("[{0}{1}]", replType, pattern);
            // return pattern if unresolved pattern
            if (!(replacedVariable.Contains(fullPattern) || replacedVariable.Equals(pattern)))
            {
                // resolve possibly remaining variables in the replacedVariable
                replacedVariable = ReplaceVariables(replacedVariable);
            }
            return replacedVariable;
        }

        private static String ReplaceProperty(String propertyName)
        {
            string propertyValue = Globals.Properties.GetProperty(propertyName);
            if (null == propertyValue)
            {
                return String.Empty;
            }
            return propertyValue;
        }

        /// <summary>
        /// Encodes old installed state and new selection as a digit: 0 = absent and stays absent, 1
        /// = newly selected, 2 = kept, 3 = removed. An unknown feature gives an empty string.
        /// </summary>
        public static String ReplaceFeatureInstallState(String featureName)
        {
            String resolvedFeatureInstallState = String.Empty;
            Feature feature = Globals.Features.GetFeature(featureName);
            if (null != feature)
            {
                if ((false == feature.OldInstallationState) && (false == feature.NewSelectionState))
                {
                    resolvedFeatureInstallState = "0";
                }
                else if ((false == feature.OldInstallationState) && (true == feature.NewSelectionState))
                {
                    resolvedFeatureInstallState = "1";
                }
                else if ((true == feature.OldInstallationState) && (true == feature.NewSelectionState))
                {
                    resolvedFeatureInstallState = "2";
                }
                else if ((true == feature.OldInstallationState) && (false == feature.NewSelectionState))
                {
                    resolvedFeatureInstallState = "3";
                }
                Logger.Instance.LogTraceMessage("Feature selection difference for: \"{0}\" is: \"{1}\"", feature.Package.Name, resolvedFeatureInstallState);
            }
            else
            {
                resolvedFeatureInstallState = String.Empty;
            }
            return resolvedFeatureInstallState;
        }

        /// <summary>
        /// Checks whether the initial (not modified by dialogs) install state differs from the install state before execution, including autoselect
        /// if the feature should be installed initially but is not installed now (because it is uninstalled, maybe by a previous uninstaller),
        /// this function will return a non-empty, non-zero string, e.g. a parent only uninstaller still having child packages to be installed
        /// if the feature should not be installed initially but is installed now, this function will return a non-empty, non-zero string, 
        /// e.g. a parent package having no child to be installed anymore.
        /// A MsiMsg which is used internally will never be affected by autoselect or twinselects.
        /// </summary>
        /// <param name="featureName"></param>
        /// <returns></returns>
        private static String ReplaceFeatureInstallStateChanged(String featureName)
        {
            String installStateChanged;
            Feature feature = Globals.Features.GetFeature(featureName);
            if (null != feature)
            {
                if (feature.ToBeInstalled != feature.InitialSelectedOrTwinSelectedState)
                {
                    installStateChanged = "1";
                }
                else
                {
                    installStateChanged = "0";
                }
            }
            else
            {
                installStateChanged = String.Empty;
            }
            return installStateChanged;
        }

        /// <summary>
        /// Names are compared without regard to case. A machine-level value overrides the process
        /// value because it is looked up second; a variable found in neither gives an empty string.
        /// </summary>
        private static String ReplaceEnvironmentVariable(String environmentVariableName)
        {
            String environmentVariableValue = String.Empty;
            IDictionary machineVariables = Environment.GetEnvironmentVariables(System.EnvironmentVariableTarget.Machine);
            foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables(System.EnvironmentVariableTarget.Process))
            {
                if (((string)entry.Key).ToUpper() == environmentVariableName.ToUpper())
                {
                    environmentVariableValue = (String)entry.Value;
                    if (null != environmentVariableValue)
                    {
                        break;
                    }
                    else
                    {
                        environmentVariableValue = String.Empty;
                        break;
                    }
                }
            }
            foreach (DictionaryEntry entry in machineVariables)
            {
                if (((string)entry.Key).ToUpper() == environmentVariableName.ToUpper())
                {
                    environmentVariableValue = (String)entry.Value;
                    if (null != environmentVariableValue)
                    {
                        break;
                    }
                    else
                    {
                        // environment variable is empty
                        environmentVariableValue = String.Empty;
                        break;
                    }
                }
            }
            return environmentVariableValue;
        }

        // format for registry key name: HKLM\SOFTWARE\Vendor\Product\ValueName
        private static String ReplaceRegistryKey(String registryKeyName)
        {
            RegistryKey srcRegBaseKey = null;
            if (registryKeyName.StartsWith(@"HKCU\"))
            {
                srcRegBaseKey = Registry.CurrentUser;
            }
            else if (registryKeyName.StartsWith(@"HKLM\"))
            {
                srcRegBaseKey = Registry.LocalMachine;
            }
            else if (registryKeyName.StartsWith(@"HKCR\"))
            {
                srcRegBaseKey = Registry.ClassesRoot;
            }
            else
            {
                // An unsupported hive is logged and treated as missing rather than thrown.
                ErrorState.ExecuteErrorLevel_4 = -1000;
                Logger.Instance.LogErrorMessage("Can't check registry key for existence: unknown registry base \"{0}\". Assuming the key does not exist.", registryKeyName);
                return "0";
            }
            // strip registry base
            String srcRegKeyPath = registryKeyName.Substring(5, registryKeyName.Length - (@"HKCU\").Length);
            String srcRegValueName;
            RegistryKey evalRegKey;
            // check for backslash at the end
            if (srcRegKeyPath.EndsWith(@"\"))
            {
                // no reg value, just key => dummy value
                srcRegValueName = String.Empty;
            }
            else
            {
                int index = srcRegKeyPath.LastIndexOf(@"\");
                // With no backslash left, the whole rest is a value name under the hive root.
                if (-1 == index)
                {
                    // search for a registry value after the base was stripped only
                    srcRegValueName = srcRegKeyPath;
                    srcRegKeyPath = String.Empty;
                }
                else if (0 == index)
                {
                    ErrorState.ExecuteErrorLevel_4 = -1000;
                    Logger.Instance.LogErrorMessage("Ignoring double \"\\\" in regKey: {0}.", registryKeyName);
                    // strip one \ so the next symbol will be the registry value name
                    srcRegValueName = srcRegKeyPath.Substring(1);
                    srcRegKeyPath = String.Empty;
                }
                else
                {
                    srcRegValueName = srcRegKeyPath.Substring(index + 1);
                    srcRegKeyPath = srcRegKeyPath.Substring(0, index);
                }
            }
            evalRegKey = null;
            string resolvedKeyState = "0";
            try
            {
                // An empty path means the hive root itself is searched.
                if (0 < srcRegKeyPath.Length)
                {
                    evalRegKey = srcRegBaseKey.OpenSubKey(srcRegKeyPath);
                }
                else
                {
                    evalRegKey = srcRegBaseKey;
                }
                if (null != evalRegKey)
                {
                    if (0 < srcRegValueName.Length)
                    {
                        // Value names are compared with exact, case-sensitive matching.
                        foreach (String regValueName in evalRegKey.GetValueNames())
                        {
                            if (regValueName == srcRegValueName)
                            {
                                resolvedKeyState = "1";
                            }
                        }
                    }
                    else
                    {
                        // no reg value, subkey exists
                        resolvedKeyState = "1";
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorState.ExecuteErrorLevel_4 = -1000;
                Logger.Instance.LogErrorMessage("Can't check registry key for existence: error accessing registry at \"{0}\\{1}\\{2}\", exception: \"{3}\". Assuming the key does not exist.",
                        srcRegBaseKey.Name, srcRegKeyPath, srcRegValueName, ex.Message);
                Logger.Instance.LogErrorMessage("Stack trace: {0}", Logger.Instance.GetFullStackTrace(ex));
            }
            finally
            {
                if (null != evalRegKey && evalRegKey != srcRegBaseKey)
                {
                    evalRegKey.Close();
                }
            }
            return resolvedKeyState;
        }

        private static String ReplaceFolderOrFile(String folderOrFileName)
        {
            string folderOrFileExists = "0";
            // trim so paths ending with a backslash will not fail
            folderOrFileName = folderOrFileName.TrimEnd(new char[] { '\\' });
            if (File.Exists(folderOrFileName) || Directory.Exists(folderOrFileName))
            {
                folderOrFileExists = "1";
            }
            return folderOrFileExists;
        }

        /// <summary>
        /// Evaluates a condition.
        /// Conditions must be in the following form:
        /// token == "abc" or token != "abc"
        /// Multiple conditions can be specified. Conditions are concatenated using &&.
        /// If there is no condition at all it evaluates to true.
        /// Placeholders can be used in the left as well as in the right side.
        /// Without an operator the condition is false if it resolves to an empty string or "0".
        /// </summary>
        /// <param name="condition">The condition to evaluate</param>
        /// <returns>True if condition was fullfiled. Otherwise false.</returns>
        public static bool EvaluateCondition(string condition)
        {
            Logger.Instance.LogTraceMessage("Evaluate condition: \"{0}\"", condition);
            if (null == condition || String.Empty == condition)
            {
                return true;
            }
            // Splits the condition on "&&" into trimmed parts; the last part is whatever follows
            // the final separator.
            IList<string> conditionTokens = new List<string>();
            bool containsToken;
            string subCondition;
            string restCondition = condition;
            do
            {
                containsToken = false;
                subCondition = String.Empty;
                // valid separators are &&
                int index = restCondition.IndexOf("&&");
                if (-1 != index)
                {
                    containsToken = true;
                    subCondition = restCondition.Substring(0, index).Trim();
                    restCondition = restCondition.Substring(index + 2, restCondition.Length - (index + 2)).Trim();
                    conditionTokens.Add(subCondition);
                }
            } while (containsToken);
            conditionTokens.Add(restCondition);
            bool evaluatedConditions = true;
            foreach (string token in conditionTokens)
            {
                string tokenLeft = String.Empty;
                string tokenRight = String.Empty;
                // check for == operator
                int index = token.IndexOf("==");
                // check for != operator
                int index2 = token.IndexOf("!=");
                // only one operator is evaluated per condition
                if (-1 != index)
                {
                    tokenLeft = token.Substring(0, index).Trim();
                    tokenRight = token.Substring(index + 2, token.Length - (index + 2)).Trim();
                    // resolve variables
                    tokenLeft = ReplaceVariables(tokenLeft);
                    tokenRight = ReplaceVariables(tokenRight);
                    evaluatedConditions = evaluatedConditions && (tokenLeft == tokenRight);
                }
                else if (-1 != index2)
                {
                    tokenLeft = token.Substring(0, index2).Trim();
                    tokenRight = token.Substring(index2 + 2, token.Length - (index2 + 2)).Trim();
                    // resolve variables
                    tokenLeft = ReplaceVariables(tokenLeft);
                    tokenRight = ReplaceVariables(tokenRight);
                    evaluatedConditions = evaluatedConditions && (tokenLeft != tokenRight);
                }
                else
                {
                    // short form: e.g. [installinstructions]
                    tokenLeft = token;

                    // resolve variables
                    tokenLeft = ReplaceVariables(tokenLeft).Trim();
                    // A bare token is false when it resolves to empty or "0", so feature and
                    // registry checks can be used directly.
                    if (String.Empty == tokenLeft || "0" == tokenLeft)
                    {
                        evaluatedConditions = false;
                    }
                }
            }
            Logger.Instance.LogTraceMessage("Evaluated condition: \"{0}\", result: \"{1}\"", condition, evaluatedConditions);
            return evaluatedConditions;
        }
    }
}
