/*
 * Parses the standard output of an external helper line by line into three command forms.
 * SetProperty sets or deletes a global property, SetFeature names a feature with three state
 * keywords, and Error carries a short and a long message. InterpretCommandOutput walks the lines
 * and keeps each one that InterpretCommandOutputLine accepts, stopping at the first line that
 * matches none of the forms. The patterns are tried in a fixed order, and a later one runs only
 * when no earlier one matched.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Tornetec.SetupGen.Logging;

namespace torneTec.SetupGen.Bootstrapper.DataStores {

  public static class ActionIO {

    /// <summary>
    /// Analyse string content of stdout stream of external tool
    /// </summary>
    /// <param name="commandOutput">Content to be analysed</param>
    /// <param name="validCommandLines">string container all successfully identified stringss</param>
    /// <param name="shortError">Short errors of all Error lines</param>
    /// <param name="longError">Long errors of all Error lines</param>
    /// <returns>false -> error</returns>
    public static bool InterpretCommandOutput(string commandOutput, out string validCommandLines, out string shortError, out string longError) {

      Logger.Instance.LogTraceMessage("Interpreting bootstrapper action command output:");
      // Null or empty output counts as success, with all three results empty.
      if (null == commandOutput || 0 == commandOutput.Length) {
        Logger.Instance.LogTraceMessage("commandOutput is empty, nothing to do, finished.");
        validCommandLines = string.Empty;
        shortError        = string.Empty;
        longError         = string.Empty;
        return true;
      }

      StringBuilder collectedValidCommandLines = new StringBuilder();
      shortError = string.Empty;
      longError = string.Empty;

      TextReader trLines = new StringReader(commandOutput);
      string line = trLines.ReadLine();
      int lineNum = 0;
      // The first unrecognised line stops parsing, so valid lines after it are ignored: for the
      // lines SetProperty A="1", hello, SetProperty B="2", only A is set and only the first line
      // is returned.
      while (null != line) {
        ++lineNum;
        Logger.Instance.LogTraceMessage("  Line {0}: \"{1}\"", lineNum, line);

        // The errors of every line are collected, so an Error line is kept when valid lines
        // follow it.
        string lineShortError;
        string lineLongError;
        if (InterpretCommandOutputLine(line, out lineShortError, out lineLongError)) {
          shortError += lineShortError;
          longError += lineLongError;
          collectedValidCommandLines.AppendLine(line);
          line = trLines.ReadLine();
        }
        else {
          Logger.Instance.LogInfoMessage("Line with no command found. Ignoring the rest of the output.");
          break;
        }
      }

      validCommandLines = collectedValidCommandLines.ToString();
      Logger.Instance.LogTraceMessage("Finished interpreting bootstrapper action command output.");

      // False exactly when an Error line was found.
      return (0 == shortError.Length);
    }
    
    /// <summary>
    /// Analyse single string content
    /// </summary>
    private static bool InterpretCommandOutputLine(string line, out string shortError, out string longError) {
      // A blank line throws ArgumentNullException, so callers must pass output with no empty lines
      // inside it, as the collector in Action produces.
      if (null == line || 0 == line.Length) {
        throw new ArgumentNullException("line", "line must not be empty.");
      }

      shortError = string.Empty;
      longError  = string.Empty;

      // is it a valid action command?
      bool validLine = false;
      // Counts matches across all three patterns for this line; a count above one turns validLine
      // back to false.
      uint foundCommands = 0;

      //Matching Set-String-Property
      /*        
       *        Syntax:
       *        
                  SetProperty [Name]="[value]" where Name is a valid property name.
                  The value will be written to standard out as SetProperty Name=Value!
       *        
       */

      foreach (Match m in Regex.Matches(line, @"^(?<Command>(SetProperty))[ \t]+(?<PropertyName>[A-Za-z_][A-Za-z0-9._]*)[ \t]*=[ \t]*""(?<PropertyValue>[^""]*)""[ \t]*$")) {
        validLine = true;
        ++foundCommands;
        if (1 < foundCommands) {
          validLine = false; // ignore the output
          continue;
        }
        string command       = m.Groups["Command"].Captures[0].ToString();
        string propertyName  = m.Groups["PropertyName"].Captures[0].ToString();
        string propertyValue = m.Groups["PropertyValue"].Captures[0].ToString();
        Logger.Instance.LogTraceMessage("  Found {0} command: name: \"{1}\" value: \"{2}\"", command, propertyName, propertyValue);

        //add property to store
        if (0 != propertyValue.Length) {
          DataStores.Globals.Properties.AddProperty(propertyName, propertyValue);
          Globals.Properties.AddProperty(propertyName, propertyValue);
        } else {
          DataStores.Globals.Properties.DeleteProperty(propertyName);
        }
      }

      //Matching Set-Feature
      /*        
       *        Syntax:
       *        
        *        SetFeature "[Feature]" ([State] [State] [State]) where Feature is a feature identifier.
        *        State is a keyword (visible/invisible/keep,selected/unselected/keep,forced/notforced/forbidden/allowed/keep).
        
       */
      if (!validLine) {
        // Example: SetFeature "Core Tools" (visible selected forced) gives name Core Tools and the
        // settings visible selected forced; the name may contain inner spaces but must not end
        // with one.
        foreach (Match m in Regex.Matches(line, @"^(?<Command>(SetFeature))[ \t]+""(?<FeatureName>([a-zA-Z_]([a-zA-Z0-9._ -]*[a-zA-Z0-9._-])?))""[ \t]*\((?<FeatureSettings>[^)]*)\)[ \t]*$")) {
          validLine = true;
          ++foundCommands;
          if (1 < foundCommands) {
            validLine = false; // ignore the output
            break;
          }
          string command         = m.Groups["Command"].Captures[0].ToString();
          string featureName     = m.Groups["FeatureName"].Captures[0].ToString();
          string featureSettings = m.Groups["FeatureSettings"].Captures[0].ToString();
          Logger.Instance.LogTraceMessage("  Found {0} command: name: \"{1}\", settings: \"{2}\"", command, featureName, featureSettings);

          uint foundSettings = 0;
          // The unanchored settings pattern expects three keywords in order (visibility,
          // selection, force), and keep is allowed in each slot; a second triple, as in (visible
          // selected forced keep keep keep), rejects the whole line, while settings with no triple
          // still leave the line accepted.
          foreach (Match n in Regex.Matches(featureSettings, @"[ \t]*(?<Setting1>((?<SetVisible>(visible))|(?<SetInvisible>(invisible))|(?<SetVisibleKeep>(keep))))[ \t]+(?<Setting2>((?<SetSelected>(selected))|(?<SetUnselected>(unselected))|(?<SetSelectedKeep>(keep))))[ \t]+(?<Setting3>((?<SetForced>(forced))|(?<SetNotForced>(notforced))|(?<SetForbidden>(forbidden))|(?<SetAllowed>(allowed))|(?<SetForcedKeep>(keep))))[ \t]*")) {
            ++foundSettings;
            if (1 < foundSettings) {
              validLine = false; // ignore the output
              break;
            }
            string setting1     = n.Groups["Setting1"].Captures[0].ToString();
            string setting2     = n.Groups["Setting2"].Captures[0].ToString();
            string setting3     = n.Groups["Setting3"].Captures[0].ToString();
            // Each flag is true when its named alternative captured; a keep leaves both flags of
            // the visibility or selection group false, and all four force flags false.
            bool setVisible     = (0 != n.Groups["SetVisible"].Captures.Count);
            bool setInvisible   = (0 != n.Groups["SetInvisible"].Captures.Count);
            bool setSelected    = (0 != n.Groups["SetSelected"].Captures.Count);
            bool setUnselected  = (0 != n.Groups["SetUnselected"].Captures.Count);
            bool setForced      = (0 != n.Groups["SetForced"].Captures.Count);
            bool setNotForced   = (0 != n.Groups["SetNotForced"].Captures.Count);
            bool setForbidden   = (0 != n.Groups["SetForbidden"].Captures.Count);
            bool setAllowed     = (0 != n.Groups["SetAllowed"].Captures.Count);
            Logger.Instance.LogTraceMessage("  Settings: visible={0} invisible={1} selected={2} unselected={3} forced={4} notForced = {5} forbidden={6} allowed={7}", setVisible, setInvisible, setSelected, setUnselected, setForced, setNotForced, setForbidden, setAllowed);
          }
        }
      }
      //Matching Error
      /*        
       *        Syntax:
       *        
                  Error "[short message]" ("[long message]") where short message  is a shorter string and the other one is more detailed.
       *        
       */
      if (!validLine) {
        // Example: Error "Disk full" ("Not enough space") gives short message Disk full and long
        // message Not enough space; the short message must be non-empty, the long one may be
        // empty, and the space after Error is optional.
        foreach (Match m in Regex.Matches(line, @"^(?<Command>(Error)[ \t]*\""(?<ShortMessage>[^\""]+)\""[ \t]*\([ \t]*\""(?<LongMessage>[^\""]*)\""[ \t]*\))$")) {
          validLine = true;
          ++foundCommands;
          if (1 < foundCommands) {
            validLine = false; // ignore the output
            break;
          }
          string command      = m.Groups["Command"].Captures[0].ToString();
          string errorMessage = m.Groups["ShortMessage"].Captures[0].ToString();
          string detailedErrorMessage = m.Groups["LongMessage"].Captures[0].ToString();
          Logger.Instance.LogTraceMessage("  Found {0} command: short message: \"{1}\" long message: \"{2}\"", command, errorMessage, detailedErrorMessage);
          // The messages are appended to values cleared at the start of this call, so they are the
          // only errors returned for this line.
          shortError += errorMessage;
          longError  += detailedErrorMessage;
        }
      }
      return validLine;
    }
  }
}
