/*
 * Loads bootstrapper actions from the CT_BS_Action table of an MSI database into two lists keyed
 * by sequence number, one run before the MSI install and one after, and runs each list in
 * ascending key order. Each action is run in one of three ways: as a UI dialog from UIActions, as
 * an internal function from InternalBSActions, or externally through Action.Execute. Results go
 * into the results list that matches the action list. UI actions share a stack of list positions,
 * so a Back answer can rewind to the previously answered dialog and drop the results recorded
 * since then. Saved answers from an ini file are parsed into LoadedPreMsiActionResults and used at
 * most once each when the matching dialog runs, so loading has to happen before Execute. Static
 * helpers turn an action list into a compacted string with one line per action, and back again.
 */
namespace torneTec.SetupGen.Bootstrapper.DataStores {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Timers;
    using System.Windows.Forms;
    using torneTec.SetupGen.Bootstrapper.Datastores;
    using torneTec.SetupGen.Bootstrapper.DataStores.Exceptions;
    using torneTec.SetupGen.Bootstrapper.DataStores.Interfaces;
    using torneTec.SetupGen.Bootstrapper.ErrorStates;
    using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
    using torneTec.SetupGen.Helpers;
    using torneTec.SetupGen.Helpers.Communication;
    using torneTec.SetupGen.Helpers.IniFile;
    using torneTec.SetupGen.Helpers.MsiFileAccess;
    using torneTec.SetupGen.Helpers.MsInstallerInterface;
    using torneTec.SetupGen.Helpers.Parser;
    using torneTec.SetupGen.Helpers.Progress;
    using Tornetec.SetupGen.Logging;
    using WindowsInstaller;

    /// <summary>
    /// Class ActionStore
    /// </summary>
    public class ActionStore : IActionStore {
        #region Constants

        /// <summary>
        /// Custom table bootstrapper actions table name
        /// </summary>
        private const string BSActionsCustomTableName = "CT_BS_Action";

        /// <summary>
        /// Custom table bootstrapper actions table - format string
        /// </summary>
        private static MsInstallerDbTableDefinition BSActionsCustomTableFormat = MsiContainerConstants.BSActionsCustomTableFormat;

        /// <summary>
        /// Custom table bootstrapper actions table - number of table columns
        /// </summary>
        private const uint BSActionsCustomTableNumColumns = 11;

        #endregion Constants

        #region Properties

        /// <summary>
        /// Bootstrapper actions using before MSI install
        /// </summary>
        private SortedList<uint, Action> m_PreMsiActions = new SortedList<uint, Action>();

        /// <summary>
        /// Bootstrapper actions using after MSI install
        /// </summary>
        private SortedList<uint, Action> m_PostMsiActions = new SortedList<uint, Action>();

        /// <summary>
        /// Results of the bootstrapper actions using before MSI install
        /// </summary>
        private SortedList<uint, string> m_PreMsiActionResults = new SortedList<uint, string>();

        /// <summary>
        /// Results of the bootstrapper actions using before MSI install, loaded from the input file
        /// </summary>
        private IDictionary<string, string> m_LoadedPreMsiActionResults = new Dictionary<string, string>();

        /// <summary>
        /// Results of the bootstrapper actions using after MSI install
        /// </summary>
        private SortedList<uint, string> m_PostMsiActionResults = new SortedList<uint, string>();

        /// <summary>
        /// uiActions
        /// </summary>
        private UIActionStore m_UIActions = new UIActionStore();

        /// <summary>
        /// the UI action call stack
        /// </summary>
        private Stack<uint> m_UIActionCallStack = new Stack<uint>();

        /// <summary>
        /// Gets or sets the pre MSI bootstrapper actions with sequence number as the key.
        /// </summary>
        /// <value>The PreMsiActions.</value>
        public SortedList<uint, Action> PreMsiActions {
            // Returns the live list, so anything added to it changes what ExecuteActionList will
            // run. Keys are sequence numbers, so enumeration follows ascending sequence order.
            get { return this.m_PreMsiActions; }

            // Only code in the same assembly can replace the whole list. A list rebuilt by
            // ActionListFromString has the same key type and ordering and can be assigned here.
            internal set { this.m_PreMsiActions = value; }
        }

        /// <summary>
        /// Gets or sets the post MSI bootstrapper actions with sequence number as the key.
        /// </summary>
        /// <value>The PostMsiActions.</value>
        public SortedList<uint, Action> PostMsiActions {
            // Holds the rows whose PostMsi column is exactly 1. The constructor ensures every key
            // here is larger than every key in PreMsiActions.
            get { return this.m_PostMsiActions; }

            internal set { this.m_PostMsiActions = value; }
        }

        /// <summary>
        /// Gets the results of the pre MSI actions.
        /// </summary>
        /// <value>The PreMsiActionResults.</value>
        public SortedList<uint, string> PreMsiActionResults {
            // Filled by ExecuteActionList during the pre-MSI run and keyed by sequence number. It
            // holds the formatted output of answered UI actions and the raw output of successful
            // external actions; internal actions store nothing here. A Back answer removes entries
            // again.
            get { return this.m_PreMsiActionResults; }
        }

        /// <summary>
        /// Gets the results of the pre MSI actions loaded from the input file.
        /// </summary>
        /// <value>The PreMsiActionResults.</value>
        public IDictionary<string, string> LoadedPreMsiActionResults {
            // Keyed by UI action name, which is the ini section name, not by sequence number.
            // ExecuteUIAction removes each entry once it has applied it, so a saved answer affects
            // a single run of that dialog.
            get { return this.m_LoadedPreMsiActionResults; }
        }

        /// <summary>
        /// Gets the results of the post MSI actions.
        /// </summary>
        /// <value>The PostMsiActionResults.</value>
        public SortedList<uint, string> PostMsiActionResults {
            // Same shape and filling rules as PreMsiActionResults, but written while the post-MSI
            // list runs.
            get { return this.m_PostMsiActionResults; }
        }

        /// <summary>
        /// Gets the UI actions identified by action name.
        /// </summary>
        /// <value>The UIActions.</value>
        public UIActionStore UIActions {
            // Dialog lookup by name. An action's Executable must name an entry here or
            // ExecuteUIAction throws. Every ini section marked with g = true must also match an
            // entry, or the ini load fails.
            get { return this.m_UIActions; }
        }

        /// <summary>
        /// Gets the stack of actions currently executed
        /// </summary>
        /// <value>The UIActions.</value>
        public Stack<uint> UIActionCallStack {
            // Holds positions in the Keys view of the list being run (listIndex values), not
            // sequence numbers. A position is pushed each time a UI action is answered with Next,
            // Skip or an unexpected answer.
            get { return this.m_UIActionCallStack; }
        }

        /// <summary>
        /// Gets the iternally defined bootstrapper actions
        /// </summary>
        /// <value>The InternalBSActions.</value>
        public InternalBsActionStore InternalBSActions {
            // Get-only auto property, so it can only be assigned in a constructor; both
            // constructors do so. ExecuteInternalFunction checks action names against its
            // InternalBsActions map.
            get;
        }

        #endregion Properties

        /// <summary>
        /// Reads every row of the custom table and sorts it into the pre- or post-MSI list.
        /// Sequence numbers must be non-negative and unique within each list, and every pre-MSI
        /// number must lie strictly below every post-MSI number. A missing table is not an error
        /// and leaves both lists empty; any other failure reaching the catch is logged and rethrown
        /// as MsiAccessException.
        /// </summary>
        public ActionStore( MsInstallerConnector cnMsiDB ) {
            // The collections are created again here, so the object starts with empty lists and an
            // empty call stack before any row is read.
            this.m_PreMsiActions = new SortedList<uint, Action>();
            this.m_PostMsiActions = new SortedList<uint, Action>();
            this.m_PreMsiActionResults = new SortedList<uint, string>();
            this.m_LoadedPreMsiActionResults = new Dictionary<string, string>();
            this.m_PostMsiActionResults = new SortedList<uint, string>();
            this.m_UIActions = new UIActionStore();

            this.m_UIActionCallStack = new Stack<uint>();

            this.InternalBSActions = new InternalBsActionStore();

            Logger.Instance.LogInfoMessage( "Reading bootstrapper actions from the Msi file \"{0}\":",
                                           cnMsiDB.MsiFileInfo.FullName );

            // Sets the pre-MSI error level to -100 before throwing, so the failure is recorded in
            // ErrorState even if the exception is caught higher up.
            if (cnMsiDB.MsiFileInfo == null) {
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new ArgumentNullException( "msiDB", "msiDB must not be null." );
            }

            try {
                // These bounds track the highest pre-MSI and the lowest post-MSI sequence number
                // seen so far, in whatever row order ReadTable delivers. Starting the post bound
                // at uint.MaxValue means no pre-MSI row can collide with it until a post-MSI row
                // has been read.
                uint largestPreMsiIndex = 0;
                uint smallestPostMsiIndex = uint.MaxValue;

                // The callback runs per row and reads eleven named columns, the count kept in
                // BSActionsCustomTableNumColumns. Each column index is found by name through the
                // table definition, so the definition decides which field of the record is read.
                cnMsiDB.ReadTable( BSActionsCustomTableFormat,
                                            "SELECT * FROM `" + ActionStore.BSActionsCustomTableName + "`",
                                            null, rowRecord => {
                                                var newAction = new Action();

                                                newAction.Name = rowRecord[BSActionsCustomTableFormat["Name"].columnIndex];
                                                newAction.QueryValue = rowRecord[BSActionsCustomTableFormat["Condition"].columnIndex];
                                                // UI and IsVital count as set for any non-zero
                                                // integer, while PostMsi and IsInternal below count
                                                // only when exactly 1. So a PostMsi value of 2 keeps
                                                // an action in the pre-MSI list.
                                                newAction.IsUI = rowRecord.get_IntegerData(BSActionsCustomTableFormat["UI"].columnIndex) != 0;
                                                newAction.Executable = rowRecord[BSActionsCustomTableFormat["Executable"].columnIndex];
                                                newAction.TrueActionArguments = rowRecord[BSActionsCustomTableFormat["TrueActionArguments"].columnIndex];
                                                newAction.FalseActionArguments = rowRecord[BSActionsCustomTableFormat["FalseActionArguments"].columnIndex];
                                                newAction.UiErrorMessage = rowRecord[BSActionsCustomTableFormat["UIErrorMessage"].columnIndex];
                                                newAction.IsVital = rowRecord.get_IntegerData(BSActionsCustomTableFormat["IsVital"].columnIndex) != 0;
                                                newAction.ExecutePostMsiInstall = rowRecord.get_IntegerData(BSActionsCustomTableFormat["PostMsi"].columnIndex) == 1;
                                                // Read as a signed integer so that negative values
                                                // can be rejected before the cast; without this
                                                // check, -1 would become 4294967295 as a uint.
                                                int sequenceNumber = rowRecord.get_IntegerData(BSActionsCustomTableFormat["SequenceNumber"].columnIndex);
                                                if (sequenceNumber < 0) {
                                                    ErrorState.PreMsiErrorLevel_3 = -200;
                                                    Logger.Instance.LogErrorMessage( "Custom table \"CT_BS_Action\" in MSI file \"" + cnMsiDB.MsiFileInfo.FullName + "\": " +
                                                                                   "negative sequence number  \"" + rowRecord.get_IntegerData(BSActionsCustomTableFormat["SequenceNumber"].columnIndex) + "\"." );
                                                    throw new MsiAccessException( "Custom table \"CT_BS_Action\" in MSI file \"" + cnMsiDB.MsiFileInfo.FullName + "\": "
                                                                                  + "negative sequence number  \"" + rowRecord.get_IntegerData(BSActionsCustomTableFormat["SequenceNumber"].columnIndex) + "\"." );
                                                }
                                                // After the check the value lies between 0 and
                                                // 2147483647, and every value in that range fits in
                                                // uint unchanged.
                                                newAction.SequenceNumber = (uint)sequenceNumber;
                                                newAction.IsInternal = rowRecord.get_IntegerData(BSActionsCustomTableFormat["IsInternal"].columnIndex) == 1;

                                                // Pre-MSI branch. A key already in PreMsiActions is
                                                // rejected with a message naming the table and file;
                                                // SortedList.Add would otherwise throw its own
                                                // ArgumentException without that context.
                                                if (!newAction.ExecutePostMsiInstall) {
                                                    if (this.PreMsiActions.ContainsKey( newAction.SequenceNumber )) {
                                                        ErrorState.PreMsiErrorLevel_3 = -200;
                                                        Logger.Instance.LogErrorMessage(
                                                                                    "Custom table \"{0}\" in MSI file \"{1}\": " +
                                                                                    "duplicate sequence number \"{2}\".",
                                                                                    ActionStore.BSActionsCustomTableName, cnMsiDB.MsiFileInfo.FullName, newAction.SequenceNumber );

                                                        throw new MsiAccessException(
                                                            string.Format(
                                                                          "Custom table \"{0}\" in MSI file \"{1}\": " +
                                                                          "duplicate sequence number \"{2}\".",
                                                                          ActionStore.BSActionsCustomTableName, cnMsiDB.MsiFileInfo.FullName, newAction.SequenceNumber
                                                                          )
                                                            );
                                                    }

                                                    // Every pre-MSI number must stay below the lowest
                                                    // post-MSI number seen so far. Example: after pre
                                                    // row 10 and post row 20, a pre row 30 gives Max(10,
                                                    // 30) = 30 >= 20 and is rejected. A pre row 15 gives
                                                    // 15 < 20, passes, and raises the pre bound to 15.
                                                    if (Math.Max( largestPreMsiIndex, newAction.SequenceNumber ) >= smallestPostMsiIndex) {
                                                        ErrorState.PreMsiErrorLevel_3 = -200;
                                                        string errMessage = string.Format( "Custom table \"{0}\" in MSI file \"{1}\": " +
                                                                            "BSAction nr. \"{2}\" is flagged as pre-msi-action, but comes after a post-msi-action.",
                                                                            ActionStore.BSActionsCustomTableName, cnMsiDB.MsiFileInfo.FullName, newAction.SequenceNumber );

                                                        Logger.Instance.LogErrorMessage( errMessage );
                                                        throw new MsiAccessException( errMessage );
                                                    } else {
                                                        largestPreMsiIndex = Math.Max( largestPreMsiIndex, newAction.SequenceNumber );
                                                    }

                                                    // Add is reached only after both checks have passed,
                                                    // so a rejected row never enters the list.
                                                    this.PreMsiActions.Add( newAction.SequenceNumber, newAction );
                                                    Logger.Instance.LogTraceMessage( "  New pre-MSI action: \"{0}\", sequence: {1}", newAction.Name, newAction.SequenceNumber );
                                                } else {
                                                    // Post-MSI branch, mirroring the pre-MSI one.
                                                    // Duplicate keys in PostMsiActions are rejected
                                                    // first, and then the ordering rule is checked from
                                                    // the other side.
                                                    if (this.PostMsiActions.ContainsKey( newAction.SequenceNumber )) {
                                                        ErrorState.PreMsiErrorLevel_3 = -200;
                                                        Logger.Instance.LogErrorMessage(
                                                                                    string.Format(
                                                                                                  "Custom table \"{0}\" in MSI file \"{1}\": " +
                                                                                                  "duplicate sequence number \"{2}\".",
                                                                                                  ActionStore.BSActionsCustomTableName, cnMsiDB.MsiFileInfo.FullName, newAction.SequenceNumber
                                                                                              )
                                                        );

                                                        throw new MsiAccessException(
                                                            string.Format(
                                                                          "Custom table \"{0}\" in MSI file \"{1}\": " +
                                                                          "duplicate sequence number \"{2}\".",
                                                                          ActionStore.BSActionsCustomTableName, cnMsiDB.MsiFileInfo.FullName, newAction.SequenceNumber
                                                                      )
                                                        );
                                                    } else {
                                                        // Rejects a post-MSI number that is not above the
                                                        // highest pre-MSI number. Example: with pre rows 10
                                                        // and 15 read, a post row 12 gives
                                                        // Min(uint.MaxValue, 12) = 12 <= 15 and fails. The
                                                        // pre bound starts at 0, so a post-MSI row with
                                                        // sequence number 0 always fails this test.
                                                        if (Math.Min( smallestPostMsiIndex, newAction.SequenceNumber ) <= largestPreMsiIndex) {
                                                            ErrorState.PreMsiErrorLevel_3 = -200;
                                                            Logger.Instance.LogErrorMessage(
                                                                                        string.Format(
                                                                                            "Custom table \"{0}\" in MSI file \"{1}\": " +
                                                                                            "sequence number \"{2}\" to small.",
                                                                                            ActionStore.BSActionsCustomTableName, cnMsiDB.MsiFileInfo.FullName, newAction.SequenceNumber
                                                                                        )
                                                                                    );

                                                            throw new MsiAccessException(
                                                                string.Format(
                                                                              "Custom table \"{0}\" in MSI file \"{1}\": " +
                                                                              "sequence number \"{2}\" to small.",
                                                                              ActionStore.BSActionsCustomTableName, cnMsiDB.MsiFileInfo.FullName, newAction.SequenceNumber
                                                                          )
                                                            );
                                                        } else {
                                                            smallestPostMsiIndex = Math.Min( smallestPostMsiIndex, newAction.SequenceNumber );
                                                        }
                                                    }

                                                    this.PostMsiActions.Add( newAction.SequenceNumber, newAction );
                                                    Logger.Instance.LogTraceMessage( string.Format( "  New post-MSI action: \"{0}\", sequence: {1}", newAction.Name, newAction.SequenceNumber ) );
                                                }
                                                // A row ends normally by returning true to
                                                // ReadTable; errors leave the callback only by
                                                // throwing.
                                                return true;
                                            }
                );
            } catch (MsiTableNotFoundException) {
                // A missing custom table means the package defines no bootstrapper actions. Both
                // lists stay empty and construction succeeds.
                Logger.Instance.LogTraceMessage( "No bootstrapper actions defined in the Msi file." );
            } catch (Exception e) {
                // Every other exception ends here, including the MsiAccessException from the row
                // checks if ReadTable passes it on. The error level is overwritten with -300 and
                // the cause is kept as the inner exception.
                ErrorState.PreMsiErrorLevel_3 = -300;
                Logger.Instance.LogErrorMessage(
                                            "Could not get the list of BootstrapperActions from MSI file \"{0}\", exception: \"{1}\".",
                                            cnMsiDB.MsiFileInfo.FullName, e.Message );

                throw new MsiAccessException(
                    string.Format(
                        "Could not get the list of BootstrapperActions from MSI file \"{0}\".", cnMsiDB.MsiFileInfo.FullName
                   ), e );
            }

            // Counts are logged only after a successful read, because every failing path above
            // throws.
            Logger.Instance.LogTraceMessage( "Created {0} pre-MSI actions.", this.PreMsiActions.Count );
            Logger.Instance.LogTraceMessage( "Created {0} post-MSI actions.", this.PostMsiActions.Count );
            Logger.Instance.LogTraceMessage( "Finished reading bootstrapper actions from the Msi file." );
        }

        /// <summary>
        /// Constructor for code in the same assembly. It reads no MSI table, so the action and
        /// result collections stay as the field initializers built them, all empty.
        /// </summary>
        internal ActionStore() {
            this.InternalBSActions = new InternalBsActionStore();
        }

        /// <summary>
        /// Executes the bootstrapper actions at the specified install point.
        /// </summary>
        /// <param name="installPoint">The installPoint.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="installPoint"/> has an illegal value.</exception>
        public bool Execute( ActionExecutePoint installPoint ) {
            // Picks the action list and result list for the install point and hands them to
            // ExecuteActionList. The return value is true when setup may continue and false when
            // an action cancelled the run. Any value other than PreMsi or PostMsi sets the error
            // level and throws.
            Logger.Instance.LogTraceMessage( "Executing {0} bootstrapper actions.", installPoint.ToString() );
            bool executionResult;

            if (installPoint == ActionExecutePoint.PreMsi) {
                executionResult = this.ExecuteActionList( this.PreMsiActions, this.PreMsiActionResults );
            } else if (installPoint == ActionExecutePoint.PostMsi) {
                executionResult = this.ExecuteActionList( this.PostMsiActions, this.PostMsiActionResults );
            } else {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage( "Illegal installPoint value: {0}.", installPoint );
                throw new ArgumentOutOfRangeException( "installPoint", installPoint, "Illegal installPoint value." );
            }

            Logger.Instance.LogTraceMessage( "Finished executing {0} bootstrapper actions. continueSetup = {1}", installPoint.ToString(), executionResult );
            // Blocks the calling thread for two seconds before returning, whether the run
            // succeeded or was cancelled.
            Thread.Sleep( 2000 );
            return executionResult;
        }

        /// <summary>
        /// Walks the list by position rather than by key, so that a Back answer can move backwards.
        /// Each pass either runs a UI action and reacts to the dialog's answer, or checks for a
        /// running external MSI operation and then runs an internal or external action. The loop
        /// ends at the end of the list or once cancelSetup is set; the method returns false exactly
        /// in that case. Exceptions from UI actions propagate instead of returning.
        /// </summary>
        private bool ExecuteActionList( SortedList<uint, Action> bsActions, SortedList<uint, string> actionResults ) {
            uint listIndex = 0;

            // Keys is a live ascending view of the sorted list, so keys[i] is the i-th smallest
            // sequence number. The listIndex values pushed on UIActionCallStack refer to positions
            // in this view.
            IList<uint> keys = bsActions.Keys;
            bool cancelSetup = false;

            while (listIndex < keys.Count && !cancelSetup) {
                uint key = keys[(int)listIndex];
                Action actionToExecute = bsActions[key];
                bool success = true;

                // ----------------------------------------------------------
                //  Execute some actions as UI action ...
                // ----------------------------------------------------------
                if (actionToExecute.IsUI) {
                    // UI actions never reach the MSI-in-progress check or the vital-action logic
                    // below; the continue at the end of this block skips them.
                    UIAction.UIActionResult actionResult;
                    string actionResultString;
                    try {
                        actionResult = this.ExecuteUIAction( actionToExecute, out actionResultString );
                    } catch (Exception e) {
                        // The GUI error level is set, but the rethrow aborts the whole run with
                        // ActionExecutionException instead of returning false.
                        success = false;
                        ErrorState.GuiMsiErrorLevel_6 = -100000;
                        Logger.Instance.LogErrorMessage( "Got exception while executing UI action \"" + actionToExecute.Name + "\", exception: \"" + e.Message + "\"." );

                        Logger.Instance.LogErrorMessage( "Stack trace: " + Logger.Instance.GetFullStackTrace( e ) );
                        cancelSetup = true;

                        throw new ActionExecutionException( "Got exception while executing UI action \"" + actionToExecute.Name + "\".", e );
                    }

                    switch (actionResult) {
                        // Next and Skip record the answer and advance. The position is pushed
                        // before advancing, so a later Back returns to this dialog.
                        case UIAction.UIActionResult.Next:
                        case UIAction.UIActionResult.Skip:
                            string formattedActionResultString;

                            string executable = actionToExecute.Executable;
                            // Feature tree dialogs store their result string unchanged. Output of
                            // every other dialog goes through ActionIO.InterpretCommandOutput, and
                            // only the formatted text is kept.
                            if ("FeatureTreeSelectionDialog" == executable || "NoFeatureTreeSelectionDialog" == executable) {
                                formattedActionResultString = actionResultString;
                            } else {
                                string unusedError;
                                string unused;
                                // interpret the result output (e.g. read "error = script returned 1")
                                ActionIO.InterpretCommandOutput( actionResultString, out formattedActionResultString, out unusedError, out unused );
                            }

                            this.UIActionCallStack.Push( listIndex );

                            // The indexer overwrites any earlier result for the same key, which
                            // happens when a dialog is answered again after Back.
                            actionResults[key] = formattedActionResultString;
                            listIndex++;
                            break;

                        case UIAction.UIActionResult.Cancel:
                            // Cancel stores no result for this action. The default property
                            // records that the user skipped setup, and the loop stops before its
                            // next pass.
                            cancelSetup = true;
                            Globals.Properties.AddDefaultProperty( "_BsSkipSetupByUser", "1" );
                            break;

                        case UIAction.UIActionResult.Back:
                            // Back with an empty stack leaves listIndex unchanged, so the same
                            // dialog is shown again.
                            if (this.UIActionCallStack.Count == 0) {
                                break;
                            }

                            // Pops the position of the last dialog answered with Next or Skip and
                            // removes the results from that position up to and including the
                            // current one. Example: a UI action at 0, an external action at 1 and
                            // a UI action at 2 answering Back pops 0, clears keys[0], keys[1] and
                            // keys[2], and restarts at 0, so the external action at 1 runs again.
                            // Removing a key that has no stored result just returns false.
                            uint firstResultToClear = this.UIActionCallStack.Pop();

                            for (uint resultToClearIndex = firstResultToClear; resultToClearIndex <= listIndex; resultToClearIndex++) {
                                actionResults.Remove( keys[(int)resultToClearIndex] );
                            }

                            listIndex = firstResultToClear;
                            break;

                        // A dialog skipped because its condition is false advances without pushing
                        // its position, so a later Back passes over it.
                        case UIAction.UIActionResult.SkippedFalseCondition:
                            // ignore
                            listIndex++;
                            break;

                        default:
                            // An unexpected answer is logged and then handled like Next through
                            // the goto, including the push and the stored result.
                            Logger.Instance.LogWarningMessage( "Ignoring unexpected UI return value \"{0}\".", actionResult );
                            goto case UIAction.UIActionResult.Next;
                    }

                    // Skips the non-UI steps below for every UI action, whatever its answer.
                    continue;
                }

                // ..... or not.
                // ----------------------------------------------------------
                //  make sure no external MSI operation is in progress
                // ----------------------------------------------------------
                if (!actionToExecute.ExecutePostMsiInstall || actionToExecute.Executable.Equals("InstallSQLServer")) {
                    // Only pre-MSI actions and a post-MSI action whose Executable is
                    // InstallSQLServer wait on this poll. When PollIsNoMsiInProgress returns true,
                    // the run is cancelled before the action starts; listIndex is not advanced,
                    // and the loop condition ends the run.
                    if (MsiInProgress.PollIsNoMsiInProgress( 1, 60 )) {
                        Logger.Instance.LogErrorMessage( "An external MSI operation is still in progress. torneTec Setup can't continue." );
                        cancelSetup = true;
                    }
                }

                // ----------------------------------------------------------
                //  Execute the actions.
                // ----------------------------------------------------------
                if (!cancelSetup) {

                    // Internal actions run through ExecuteInternalFunction. Their result string is
                    // checked here but is not stored in actionResults.
                    if (actionToExecute.IsInternal) {
                        try {
                            string actionResultString;
                            success = this.ExecuteInternalFunction( actionToExecute, out actionResultString );

                            if (!success) {
                                Logger.Instance.LogErrorMessage( "Error executing action \"{0}\".", actionToExecute.Name );

                                // A failed vital internal action stops the run: break leaves the
                                // while loop at once, skips listIndex++, and the method returns
                                // false. A failed non-vital one falls through, and the run
                                // continues.
                                if (actionToExecute.IsVital) {
                                    Logger.Instance.LogErrorMessage( "Internal BS Action is marked as vital. Can't continue." );
                                    cancelSetup = true;
                                    break;
                                }
                            }

                            // A PrepareUpdateBsMsi action can end the run on purpose.
                            // ExecuteInternalFunction counts a BOOTSTRAPPER_FINISH_EXCECUTE result
                            // as success, and here cancelSetup plus break make Execute return
                            // false, so no later action of this list runs.
                            if (actionToExecute.Executable.Equals("PrepareUpdateBsMsi")) {
                                if (!string.IsNullOrEmpty(actionResultString) && "BOOTSTRAPPER_FINISH_EXCECUTE".Equals(actionResultString)) {
                                    Logger.Instance.LogTraceMessage(actionResultString);
                                    actionResultString = string.Empty;
                                    cancelSetup = true;
                                    break;
                                }
                            }
                        } catch (Exception e) {
                            // Exceptions from internal actions, including the one thrown for an
                            // unknown action name, are caught here and not propagated. Only the
                            // vital flag decides whether the run stops.
                            success = false;
                            ErrorState.InternalBSActionStoreErrorLevel_5 = -10000;
                            Logger.Instance.LogErrorMessage(
                                                        "Error while executing internal action \"{0}\", exception: \"{1}\".",
                                                        actionToExecute.Name, e.Message );

                            Logger.Instance.LogErrorMessage( "Stack trace: {0}", Logger.Instance.GetFullStackTrace( e ) );

                            if (actionToExecute.IsVital) {
                                Logger.Instance.LogErrorMessage( "Internal BS Action is marked as vital. Can't continue." );
                                cancelSetup = true;
                                break;
                            }
                        }
                    } else {
                        // Start the action and get the results or throw exceptions
                        // However, treat exceptions the same as an error code.
                        string actionResultString;
                        try {
                            // External actions run through Action.Execute. An exception becomes a
                            // failed result with an empty string, so thrown errors and error
                            // returns take the same path below.
                            success = actionToExecute.Execute( out actionResultString );
                        } catch (Exception e) {
                            success = false;
                            actionResultString = string.Empty;
                            ErrorState.ExecuteErrorLevel_4 = -1000;
                            Logger.Instance.LogErrorMessage(
                                                        "Error while executing action \"{0}\", exception: \"{1}\".",
                                                        actionToExecute.Name, e.Message );

                            Logger.Instance.LogErrorMessage( "Stack trace: {0}", Logger.Instance.GetFullStackTrace( e ) );
                        }

                        // save the result:
                        if (success) {
                            // Only successful external results are stored; a failed non-vital
                            // action leaves no entry for its key.
                            actionResults[key] = actionResultString;
                        } else // or check for vital actions:
                          {
                            Logger.Instance.LogErrorMessage( "Error executing action \"{0}\".", actionToExecute.Name );

                            if (actionToExecute.IsVital) {
                                Logger.Instance.LogErrorMessage( "Action is marked as vital. Can't continue." );
                                cancelSetup = true;
                                break;
                            }
                        }
                    }

                    // Reached only when neither the MSI poll nor a vital failure cancelled the
                    // step; the breaks above leave the loop before this line.
                    listIndex++;
                }
            }

            // The result reflects only cancellation, so a run with failed non-vital actions still
            // returns true.
            if (cancelSetup) {
                Logger.Instance.LogWarningMessage( "Cancelled Actions" );
                return false;
            } else {
                return true;
            }
        }

        /// <summary>
        /// Executes a user interface action.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        /// <param name="actionResultString">The action result string.</param>
        /// <returns>UiActionResult with the next set of actions to be executed.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="action"/> is <b>null</b>.</exception>
        /// <exception cref="ActionExecutionException">Error executing user interface action.</exception>
        private UIAction.UIActionResult ExecuteUIAction( Action action, out string actionResultString ) {
            // Finds the dialog by the action's Executable, evaluates the condition, applies any
            // saved answer for this dialog, and then shows the dialog with the substituted
            // TrueActionArguments, returning its answer. An unknown dialog name throws before the
            // condition is evaluated.
            Logger.Instance.LogTraceMessage( "........................................................................................................" );
            Logger.Instance.LogTraceMessage(
                                        "Processing bootstrapper action (UI) name: \"" + action.Name +
                                        "\", executable: \"" + action.Executable + "\" ."
                                    );
            Logger.Instance.LogTraceMessage( "........................................................................................................" );

            string uiActionName = action.Executable;
            if (!this.UIActions.Actions.ContainsKey( uiActionName )) {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage( string.Format( Resources.Msg_Unknown_UIAction, uiActionName ) );

                throw new ActionExecutionException( string.Format( Resources.Msg_Unknown_UIAction, uiActionName ) );
            }

            // This indexer lookup cannot miss, because the key was checked just above.
            UIAction uiAction = this.UIActions.Actions[uiActionName];

            // A false condition returns SkippedFalseCondition with an empty result before any
            // progress message or saved answer is processed. A saved answer for this dialog
            // therefore stays in LoadedPreMsiActionResults.
            if (!VariablePattern.EvaluateCondition( action.QueryValue )) {
                Logger.Instance.LogTraceMessage( "Condition evaluated false \"{0}\": action will be skipped.", action.Name );

                actionResultString = string.Empty;
                return UIAction.UIActionResult.SkippedFalseCondition;
            }

            // The pipe message that follows is the progress value plus 10, a '#', then the text.
            // With CurrentOverAllProgress at 40 it sends "50#Configuring input data ...".
            Logger.Instance.LogTraceMessage( "Condition evaluated true: execute action: \"{0}\"", action.Name );

            // update progress text
            PipeCommunication.Instance.SendMessage(
                                                    string.Format(
                                                                  "{0}{1}Configuring input data ...",
                                                                  Progress.CurrentOverAllProgress + 10,
                                                                  "#"
                                                                  ),
                                                    false, false );

            UIAction.UIActionResult returnResult;

            // Load saved action results ...
            if (0 != this.LoadedPreMsiActionResults.Count) {
                // A saved answer applies only when an entry exists under this dialog's name. The
                // lookup key is the Executable, which matches the ini section name stored by
                // LoadResultStringsFromIniFile.
                string actionResultToLoad;

                if (this.LoadedPreMsiActionResults.TryGetValue( uiActionName, out actionResultToLoad )) {
                    if (uiActionName == "FeatureTreeSelectionDialog" || uiActionName == "NoFeatureTreeSelectionDialog") {

                        // For feature tree dialogs, a _BsInstall value of "1" ignores the saved
                        // tree and sets the properties for the custom tree state. Any other value
                        // restores the tree from the saved string.
                        if ("1" == PropertyStore.GlobalProperties.GetProperty( "_BsInstall" )) {

                            Globals.Properties.AddProperty( "_BsSavedTreeState", "0" );
                            Globals.Properties.AddProperty( "_BsTreeStateAll", "0" );
                            Globals.Properties.AddProperty( "_BsTreeStateCustom", "1" );
                        } else {
                            Globals.Properties.AddProperty( "_BsTreeStateAll", "0" );
                            Globals.Properties.AddProperty( "_BsTreeStateCustom", "0" );

                            // A tree string that cannot be restored throws
                            // InvalidOperationException. That exception is outside the try below,
                            // so ExecuteActionList's catch wraps it as ActionExecutionException.
                            // _BsSavedTreeState becomes "1" only after a successful restore.
                            if (!Globals.Features.TreeStateFromString( actionResultToLoad )) {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Logger.Instance.LogErrorMessage( "Error restoring the feature tree state." );
                                throw new InvalidOperationException( "Error restoring the feature tree state." );
                            }
                            Globals.Properties.AddProperty( "_BsSavedTreeState", "1" );
                        }
                    } else {
                        Logger.Instance.LogTraceMessage( "Applying the loaded action results for action {0}.", uiActionName );
                        string formattedResult;
                        string error;
                        string unused;
                        // interpret the result output (e.g. read "error = script returned 1")
                        if (!ActionIO.InterpretCommandOutput( actionResultToLoad, out formattedResult, out error, out unused )) {
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            Logger.Instance.LogErrorMessage( "Error applying loaded results of action \"" + uiActionName + "\": \"Error\" directive not allowed." );
                            throw new InvalidOperationException( "Error applying loaded results of action \"" + uiActionName + "\": \"Error\" directive not allowed." );
                        }
                    }
                    // Removing the entry means each saved answer applies only to the first shown
                    // run of the dialog; after a Back, the dialog appears without it.
                    this.LoadedPreMsiActionResults.Remove( uiActionName );
                }
            }

            try {
                // Dialogs use only TrueActionArguments. After variable substitution, a non-empty
                // string is passed as a one-element argument array, and an empty or null result
                // passes null.
                string trueActionArguments = VariablePattern.ReplaceVariables( action.TrueActionArguments );
                if (!string.IsNullOrEmpty( trueActionArguments )) {
                    var arguments = new object[]{
                        trueActionArguments,
                    };
                    Logger.Instance.LogTraceMessage( "True Actions Argument is: {0}", trueActionArguments );

                    returnResult = uiAction.ShowWithArgs( out actionResultString, arguments );
                } else {
                    returnResult = uiAction.ShowWithArgs( out actionResultString, null );
                }
            } catch (Exception e) {
                // Dialog exceptions are wrapped as ActionExecutionException, and ExecuteActionList
                // wraps them once more, so the dialog's own exception sits two InnerException
                // levels down.
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                Logger.Instance.LogErrorMessage( "Got exception while executing UI action \"" + uiActionName + "\", exception: \"" + e.Message + "\"." );
                Logger.Instance.LogErrorMessage( "Stack trace: " + Logger.Instance.GetFullStackTrace( e ) );
                throw new ActionExecutionException( "Got exception while executing UI action \"" + uiActionName + "\".", e );
            }
            Logger.Instance.LogTraceMessage( "Finished processing bootstrapper UI action \"{0}\".", action.Name );
            return returnResult;
        }

        /// <summary>
        /// Executes an internal bootstrapper action.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        /// <param name="actionResultString">The action result string.</param>
        /// <returns>true if successfull.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="action"/> is <b>null</b>.</exception>
        /// <exception cref="ActionExecutionException">Error executing user interface action.</exception>
        private bool ExecuteInternalFunction( Action action, out string actionResultString ) {
            // Checks the name against InternalBSActions, builds the arguments, and runs the
            // function only when the condition holds. A false condition only logs and returns true
            // with an empty result, so the caller treats it as success. The result string also
            // carries errors: empty or BOOTSTRAPPER_FINISH_EXCECUTE means success, and any other
            // text means failure.
            string actionArguments = string.Empty;
            actionResultString = "";

            string internalActionName = action.Executable;
            Logger.Instance.LogTraceMessage( "........................................................................................................" );
            Logger.Instance.LogTraceMessage(
                                        "Processing bootstrapper action (internal) name: \"" + action.Name +
                                        "\", executable: \"" + action.Executable + "\" ."
                                    );
            Logger.Instance.LogTraceMessage( "........................................................................................................" );

            // An unknown name throws ActionExecutionException, which the caller's catch turns into
            // a failure that stops the run only for vital actions.
            if (!this.InternalBSActions.InternalBsActions.ContainsKey( internalActionName )) {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage(
                                            string.Format(
                                                          Resources.Msg_Error_InternalActionUnknown,
                                                          internalActionName
                                                      )
                );
                throw new ActionExecutionException(
                    string.Format(
                                  Resources.Msg_Error_InternalActionUnknown,
                                  internalActionName
                              )
                );
            }

            // Arguments are substituted from TrueActionArguments before the condition is
            // evaluated, and are replaced with the substituted FalseActionArguments when it is
            // false.
            actionArguments = VariablePattern.ReplaceVariables( action.TrueActionArguments );

            if (!VariablePattern.EvaluateCondition( action.QueryValue )) {
                Logger.Instance.LogInfoMessage( "Condition evaluated false \"{0}\": Don't execute internal BootStrapper action.", action.Name );
                actionArguments = VariablePattern.ReplaceVariables( action.FalseActionArguments );
            } else {
                //*****************************************
                // Execute internal BootStrapper action ...
                //*****************************************
                Logger.Instance.LogInfoMessage( "Condition evaluated true: execute internal BootStrapper action: \"{0}\"", action.Name );
                Logger.Instance.LogTraceMessage( "Arguments = \"{0}\"", actionArguments );

                // update progress text
                PipeCommunication.Instance.SendMessage(
                                                       string.Format(
                                                                     "{0}{1}Processing {2} ...",
                                                                     Progress.CurrentOverAllProgress + 10,
                                                                     "#",
                                                                     action.Name
                                                                 ),
                                                       false, false );


                // ExecuteFunction is called on the type, not on the InternalBSActions instance
                // checked above. It fills actionResultString, which the check below reads.
                InternalBsActionStore.ExecuteFunction( internalActionName, actionArguments, out actionResultString );

                // Example: an empty result or BOOTSTRAPPER_FINISH_EXCECUTE returns true, leaving
                // the caller to react to the latter. Any other text sets the error level, is
                // logged, and returns false.
                if (!string.IsNullOrEmpty( actionResultString ) && !"BOOTSTRAPPER_FINISH_EXCECUTE".Equals( actionResultString )) {
                    ErrorState.InternalBSActionStoreErrorLevel_5 = -10000;
                    Logger.Instance.LogErrorMessage( "internal BootStrapper action returns: {0}", actionResultString );
                    return false;
                }
                Logger.Instance.LogInfoMessage( "Finished internal BootStrapper action: \"{0}\"", action.Name );
            }

            return true;
        }

        /// <summary>
        /// Loads the bootstrapper input configuration file.
        /// </summary>
        /// <param name="configFile">The configuration file.</param>
        /// <returns><b>true</b> if successfull, <b>false</b> otherwise.</returns>
        public bool LoadBootStrapperInput( string configFile ) {
            // Runs three steps in order, each only if the one before succeeded: deserialize the
            // file, validate it, then apply its action results. The first false ends the chain and
            // is returned. All three steps belong to BsUnattededData; this method does not touch
            // the store's own collections.
            bool success = true;
            Logger.Instance.LogInfoMessage( "Loading configuration file: <{0}>.", configFile );
            success = BsUnattededData.DeserializeBsInput( configFile );
            if (success) {
                success = BsUnattededData.ValidateBsInput();
                if (success) {
                    success = BsUnattededData.SetActionResultsFromXml();
                }
            }
            return success;
        }

        /// <summary>
        /// Loads the UI actions result strings from an ini file.
        /// </summary>
        /// <param name="loadFileName">Name of the ini file to load.</param>
        /// <returns><b>true</b> if successfull, <b>false</b> otherwise.</returns>
        /// <exception cref="InvalidOperationException">Can't read inifile.</exception>
        public bool LoadResultStringsFromIniFile( string loadFileName ) {
            // Reads an ini file of saved answers into LoadedPreMsiActionResults. First the
            // SystemInfo section must exist and its MAINPRODUCTCODE must validate against the
            // current property; then custom deselections are collected, and finally one result
            // string is built per section marked with g = true. Structural problems throw
            // InvalidOperationException and clear the loaded results, while unknown keys only make
            // the return value false.
            bool success = true;
            Logger.Instance.LogInfoMessage( "Loading ini file \"{0}\".", loadFileName );

            var iniFile = new IniFileHandler();

            try {
                // A read error is rethrown here, before the try below, so
                // LoadedPreMsiActionResults is left as it was.
                iniFile.ReadFile( loadFileName );
            } catch (Exception e) {
                Logger.Instance.LogErrorMessage( "Can't read configuration file \"{0}\", exception: \"{1}\".", loadFileName, e.Message );
                Logger.Instance.LogErrorMessage( Logger.Instance.GetFullStackTrace( e ) );
                throw new InvalidOperationException( "Can't read configuration file \"" + loadFileName + "\".", e );
            }

            try {
                // Exceptions inside this try are caught at its end, including the ones raised for
                // a missing SystemInfo section or an unknown dialog name. There
                // LoadedPreMsiActionResults is cleared and the exception is rethrown wrapped.
                Section savedSystemInfo = iniFile.Sections.GetSection( "SystemInfo" );

                if (null == savedSystemInfo) {
                    Logger.Instance.LogErrorMessage( "No saved computer state found in configuration file \"" + loadFileName + "\"." );
                    throw new InvalidOperationException( "No saved computer state found in configuration file \"" + loadFileName + "\"." );
                }

                Logger.Instance.LogTraceMessage( "Comparing the saved system settings with the active values." );

                // compare at least the Windows main product code which should be equal in the ini and the machine.
                bool errorOccurred = false;

                // The comparison is delegated to Helpers.ValidateMainProductCode. A mismatch sets
                // the error level and returns false without throwing, before anything from this
                // file is loaded.
                string mainProductCode = Globals.Properties.GetProperty( "MAINPRODUCTCODE" );
                string mainProductCodeSaved = savedSystemInfo.Setting( "MAINPRODUCTCODE" );

                if (errorOccurred | !Helpers.ValidateMainProductCode( mainProductCode, mainProductCodeSaved )) {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Logger.Instance.LogWarningMessage( Resources.Msg_ConfigFileIncompatible_Mpc );
                    return false;
                }

                // Every value of key c in CustomFeatureTreeDeSelection is added to
                // CustomFeatureTreeSelection.LoadedCustomFeatureTreeSelection; other keys in that
                // section are ignored. This happens before the section loop, and the clearing in
                // the catch does not touch these entries.
                Section customFeatureTreeDeSelectionSection = iniFile.Sections.GetSection( "CustomFeatureTreeDeSelection" );
                if (!(null == customFeatureTreeDeSelectionSection)) {
                    Logger.Instance.LogTraceMessage( "Found CustomFeatureTreeDeSelection section." );

                    foreach (KeyValuePair<string, IList<string>> keyValuePair in customFeatureTreeDeSelectionSection.Settings) {
                        if ("c" == keyValuePair.Key) {
                            foreach (string customDeSelection in keyValuePair.Value) {
                                Logger.Instance.LogTraceMessage( "Found CustomFeatureTreeDeSelection:{0}", customDeSelection );
                                CustomFeatureTreeSelection.LoadedCustomFeatureTreeSelection.Add( customDeSelection );
                            }
                        }
                    }
                }

                // Every section is visited, SystemInfo included, but only sections whose g setting
                // is exactly the lowercase string true produce a result.
                foreach (string sectionName in (NameObjectCollectionBase)iniFile.Sections) {
                    Section actionToLoad = iniFile.GetSection( sectionName );

                    Logger.Instance.LogTraceMessage( "Section \"{0}\"", sectionName );
                    // are these sections of interest? look for "<guiAction> = true" sections.
                    if ((!actionToLoad.ContainsSetting( "g" )) || ("true" != actionToLoad.Setting( "g" ))) {
                        // ignore this section
                        Logger.Instance.LogTraceMessage( "Ignoring ini file section \"{0}\": contains no \"gui\" setting.", actionToLoad.Name );
                        continue;
                    }

                    // does an UI action with the same name as the section exist?
                    if (!this.UIActions.Actions.ContainsKey( actionToLoad.Name )) {
                        success = false;
                        Logger.Instance.LogErrorMessage( "Invalid ini file: no UI action with the same name as section \"" + actionToLoad.Name + "\" found." );
                        this.LoadedPreMsiActionResults.Clear();
                        throw new InvalidOperationException( "Invalid ini file: no UI action with the same name as section \"" + actionToLoad.Name + "\" found." );
                    }

                    // get the action results ...
                    var actionResults = new StringBuilder();

                    // Feature tree sections keep only the non-empty values of key f, one per line;
                    // other keys are ignored.
                    if ("FeatureTreeSelectionDialog" == actionToLoad.Name || "NoFeatureTreeSelectionDialog" == actionToLoad.Name) {
                        // build the result string.
                        foreach (KeyValuePair<string, IList<string>> keyValuePair in actionToLoad.Settings) {
                            if ("f" == keyValuePair.Key) {

                                foreach (string featureResults in keyValuePair.Value) {
                                    if (!string.IsNullOrEmpty( featureResults )) {
                                        actionResults.AppendLine( featureResults );
                                        Logger.Instance.LogTraceMessage( "Ini file information \"{0}\"", featureResults );
                                    }
                                }
                            }
                        }
                    } else {
                        // Other sections gather the values of keys p, f and e separately, so the
                        // result is always all path lines, then feature lines, then error lines,
                        // whatever order the file uses. Any key outside p, f, e and g makes the
                        // method return false, but the section is still stored.
                        var paths = new StringBuilder();
                        var features = new StringBuilder();
                        var error = new StringBuilder();
                        // build the result string.
                        foreach (KeyValuePair<string, IList<string>> keyValuePair in actionToLoad.Settings) {
                            if ("p" == keyValuePair.Key) {
                                foreach (string pathResults in keyValuePair.Value) {
                                    paths.AppendLine( pathResults );
                                }
                            } else if ("f" == keyValuePair.Key) {
                                foreach (string featureResults in keyValuePair.Value) {
                                    features.AppendLine( featureResults );
                                }
                            } else if ("e" == keyValuePair.Key) {
                                foreach (string errorResults in keyValuePair.Value) {
                                    error.AppendLine( errorResults );
                                }
                            } else if ("g" == keyValuePair.Key) {
                                // ignore this key
                            } else {
                                success = false;
                                Logger.Instance.LogErrorMessage( "Unknown key: \"{0}\".", keyValuePair.Key );
                            }
                        }

                        // pathResults
                        using (var reader = new StringReader( paths.ToString() )) {
                            var thisLine = reader.ReadLine();
                            while (!string.IsNullOrEmpty( thisLine )) {
                                actionResults.AppendLine( thisLine );
                                thisLine = reader.ReadLine();
                            }
                        }

                        // featureResults
                        if (0 != features.Length) {
                            // A feature block that, once trimmed, equals all or custom in any
                            // letter case is copied unchanged, trailing newline included. Any
                            // other block is passed through Helpers.Expand and copied line by line
                            // up to its first empty line.
                            if (features.ToString().TrimEnd().Equals( "all", StringComparison.OrdinalIgnoreCase )) {
                                // special feature string: complete feature set
                                actionResults.Append( features.ToString() );
                            } else if (features.ToString().TrimEnd().Equals( "custom", StringComparison.OrdinalIgnoreCase )) {
                                // special feature string: complete custom set
                                actionResults.Append( features.ToString() );
                            } else {
                                using (var reader = new StringReader( Helpers.Expand( features.ToString() ) )) {
                                    var thisLine = reader.ReadLine();
                                    while (!string.IsNullOrEmpty( thisLine )) {
                                        actionResults.AppendLine( thisLine );
                                        thisLine = reader.ReadLine();
                                    }
                                }
                            }
                        }

                        // errorResults
                        using (var reader = new StringReader( error.ToString() )) {
                            // Error lines follow the same first-empty-line rule as the path lines.
                            var thisLine = reader.ReadLine();
                            while (!string.IsNullOrEmpty( thisLine )) {
                                actionResults.AppendLine( thisLine );
                                thisLine = reader.ReadLine();
                            }
                        }
                    }

                    // The indexer keeps only the last section with a given name and overwrites a
                    // result loaded by an earlier call.
                    this.LoadedPreMsiActionResults[actionToLoad.Name] = actionResults.ToString();
                }
            } catch (Exception e) {
                // Clearing here discards the results of this call and any left from earlier loads,
                // so LoadedPreMsiActionResults is empty after any failure inside the try.
                success = false;
                Logger.Instance.LogErrorMessage( "Error interpreting configuration file \"" + loadFileName + "\". Reason: \"" + e.Message + "\"." );
                Logger.Instance.LogErrorMessage( Logger.Instance.GetFullStackTrace( e ) );
                ErrorState.PreMsiErrorLevel_3 = -100;
                this.LoadedPreMsiActionResults.Clear();
                throw new InvalidOperationException( "Error interpreting configuration file \"" + loadFileName + "\".", e );
            }
            return success;
        }

        /// <summary>
        /// Check setting value of saved system info.
        /// </summary>
        /// <param name="settingName">The name of the setting to compare.</param>
        /// <param name="savedSystemInfo">The savedSystemInfo.</param>
        /// <returns>true if setting match</returns>
        private static bool CheckSavedSystemSetting( string settingName, Section savedSystemInfo ) {
            // Compares one saved setting with the current global property of the same name, using
            // ordinal, case-sensitive string equality. A null saved value fails the check even
            // when the current property is null too. Any failure sets the error level and returns
            // false.
            string savedSetting = savedSystemInfo.Setting( settingName );
            string currentSetting = Globals.Properties.GetProperty( settingName );

            if ((null == savedSetting)
                || (currentSetting != savedSetting)) {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage( "Value {0} does not match. Saved: \"{1}\", active: \"{2}\".", settingName, savedSetting, currentSetting );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a string with actions.
        /// </summary>
        /// <param name="actionList">The actionList</param>
        /// <returns>string with all Actions and its results.</returns>
        /// <exception cref="InvalidOperationException">Can't save action list.</exception>
        public static string ActionListToString( SortedList<uint, Action> actionList ) {
            // Writes one line per action in ascending key order, each with eleven fields wrapped
            // in angle brackets, in the field order ActionListFromString parses. Booleans are
            // written by bool.ToString as True or False, and free-text fields go through
            // Parser.EscapeSaveString.
            var actionsListString = new StringBuilder();
            try {
                foreach (KeyValuePair<uint, Action> action in actionList) {
                    actionsListString.Append( "<" );
                    actionsListString.Append( action.Value.SequenceNumber );

                    actionsListString.Append( "><" );
                    actionsListString.Append( action.Value.Name );

                    actionsListString.Append( "><" );
                    actionsListString.Append( action.Value.IsUI );

                    actionsListString.Append( "><" );
                    actionsListString.Append( action.Value.IsVital );

                    actionsListString.Append( "><" );
                    actionsListString.Append( action.Value.ExecutePostMsiInstall );

                    actionsListString.Append( "><" );
                    actionsListString.Append( action.Value.IsInternal );

                    actionsListString.Append( "><" );
                    actionsListString.Append( Parser.EscapeSaveString( action.Value.Executable ) );

                    actionsListString.Append( "><" );
                    actionsListString.Append( Parser.EscapeSaveString( action.Value.TrueActionArguments ) );

                    actionsListString.Append( "><" );
                    actionsListString.Append( Parser.EscapeSaveString( action.Value.FalseActionArguments ) );

                    actionsListString.Append( "><" );
                    actionsListString.Append( Parser.EscapeSaveString( action.Value.QueryValue ) );

                    actionsListString.Append( "><" );
                    actionsListString.Append( Parser.EscapeSaveString( action.Value.UiErrorMessage ) );

                    actionsListString.AppendLine( ">" );
                }
            } catch (Exception e) {
                // Any exception while building the text is logged and replaced by an
                // InvalidOperationException that does not carry the original as inner exception.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Logger.Instance.LogErrorMessage( "Can't save the action list: exception \"{0}\".", e );
                throw new InvalidOperationException( "Can't save the action list" );
            }

            // The compacted text is returned, not the raw text; ActionListFromString applies
            // Helpers.Expand before parsing it.
            return Helpers.Compact( actionsListString.ToString() );
        }

        /// <summary>
        /// Recreates the actions.
        /// </summary>
        /// <param name="actionListInfoString">The actionListInfoString.</param>
        /// <param name="actionList">The actionList.</param>
        /// <returns><b>true</b> if successfull, <b>false</b> otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="actionListInfoString"/> is <b>null</b>.</exception>
        public static bool ActionListFromString( string actionListInfoString, out SortedList<uint, Action> actionList ) {
            Logger.Instance.LogTraceMessage( "Loading action list from string." );
            // Reverses ActionListToString: the input goes through Helpers.Expand, and each line is
            // matched against the eleven-field pattern and turned into an Action. On any failure
            // the list is emptied and false is returned, so callers never receive a partial list.
            actionList = new SortedList<uint, Action>();
            bool success = true;

            // The first six fields need at least one character, the last five may be empty, and no
            // field may contain '>'. The pattern is not anchored, so text around the first match
            // on a line is ignored. Example:
            // <10><Prepare><False><True><False><False><run.exe><><><><> matches with sequence
            // number 10 and empty captures for the last four fields.
            const string destination = @"<(?<SequenceNumber>[^>]+)><(?<Name>[^>]+)><(?<IsUI>[^>]+)><(?<IsVital>[^>]+)><(?<ExecutePostMsiInstall>[^>]+)><(?<IsInternal>[^>]+)><(?<Executable>[^>]*)><(?<TrueActionArguments>[^>]*)><(?<FalseActionArguments>[^>]*)><(?<QueryValue>[^>]*)><(?<UiErrorMessage>[^>]*)>";

            try {
                using (TextReader reader = new StringReader( Helpers.Expand( actionListInfoString ) )) {
                    // Reading stops at the first empty line, so nothing after a blank line is
                    // parsed.
                    string thisBsAction = reader.ReadLine();

                    while (!string.IsNullOrEmpty( thisBsAction ) & success) {
                        Match m = Regex.Match( thisBsAction, destination );

                        if (m.Success) {
                            // get the bootstrapper action
                            uint sequenceNumber = UInt32.Parse( m.Groups["SequenceNumber"].Captures[0].ToString() );
                            string name = m.Groups["Name"].Captures[0].ToString();
                            Boolean isUI = Boolean.Parse( m.Groups["IsUI"].Captures[0].ToString() );
                            Boolean isVital = Boolean.Parse( m.Groups["IsVital"].Captures[0].ToString() );
                            Boolean executePostMsiInstall = Boolean.Parse( m.Groups["ExecutePostMsiInstall"].Captures[0].ToString() );
                            Boolean isInternal = Boolean.Parse( m.Groups["IsInternal"].Captures[0].ToString() );
                            string executable = Parser.UnescapeSaveString( m.Groups["Executable"].Captures[0].ToString() );
                            string trueActionArguments = Parser.UnescapeSaveString( m.Groups["TrueActionArguments"].Captures[0].ToString() );
                            string falseActionArguments = Parser.UnescapeSaveString( m.Groups["FalseActionArguments"].Captures[0].ToString() );
                            string queryValue = Parser.UnescapeSaveString( m.Groups["QueryValue"].Captures[0].ToString() );
                            string uiErrorMessage = Parser.UnescapeSaveString( m.Groups["UiErrorMessage"].Captures[0].ToString() );

                            var action = new Action {
                                SequenceNumber = sequenceNumber,
                                Name = name,
                                IsUI = isUI,
                                IsVital = isVital,
                                ExecutePostMsiInstall = executePostMsiInstall,
                                IsInternal = isInternal,
                                Executable = executable,
                                TrueActionArguments = trueActionArguments,
                                FalseActionArguments = falseActionArguments,
                                QueryValue = queryValue,
                                UiErrorMessage = uiErrorMessage
                            };

                            // A repeated sequence number keeps the first definition. The later one
                            // is only logged at trace level and does not make the load fail.
                            if (!actionList.ContainsKey( sequenceNumber )) {
                                actionList.Add( sequenceNumber, action );
                            } else {
                                string errorMessage = string.Format( "Bootstrapper action with sequence number {0} has multiple definitions in bootstrapper.data.", sequenceNumber );
                                Logger.Instance.LogTraceMessage( errorMessage );
                            }
                        } else {
                            // A line that does not match ends the load at once with an empty list,
                            // even if earlier lines were valid.
                            Logger.Instance.LogErrorMessage( "Error parsing action list line: \"{0}\".", thisBsAction );
                            success = false;
                            actionList.Clear();
                            break;
                        }

                        thisBsAction = reader.ReadLine();
                    }
                }
            } catch (Exception e) {
                // Exceptions from Expand, the parsers or the reader all end here and are reported
                // to the caller only through the false return and the emptied list.
                Logger.Instance.LogErrorMessage( "Can't reconstruct action list from string. Exception: \"{0}\".", e.Message );
                success = false;
                actionList.Clear();
            }

            Logger.Instance.LogTraceMessage( "Finished loading action list from string." );

            return success;
        }
    }
}
