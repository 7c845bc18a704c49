/*
 * Maps action names to private static methods of this class and runs them by reflection, so setup
 * steps can be triggered by a name plus one argument string. The constructor registers a fixed
 * list of names in a dictionary and then checks that a same-named private static method exists for
 * each, failing construction otherwise. ExecuteFunction looks up the method by name, invokes it
 * with the argument string, copies the out result back, logs success or failure and records any
 * failure in ErrorState. The action methods mostly split their argument string on ';' for
 * CmdArgParser, validate required keys, delegate to a helper class and turn exceptions into a
 * false return with the exception message as result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;

using static torneTec.SetupGen.Bootstrapper.DataStores.PropertyStore;

using Tornetec.SetupGen.Logging;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.ExternalResources;
using torneTec.SetupGen.Bootstrapper.InternalBSFunctions;
using torneTec.SetupGen.Helpers;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Holds the registry of internal bootstrapper actions and their implementations. An
    /// implementation has to be a private static method shaped like bool Name(string args, out
    /// string result), because both the startup check and ExecuteFunction find methods by exact
    /// name among non-public static members.
    /// </summary>
    public class InternalBsActionStore
    {
        #region Declarations
        #endregion

        #region Constructors
        /// <summary>
        /// Registers the action names and then checks them against this class's own methods. The
        /// order matters: FindAllMethods walks the dictionary, so it has to run after all
        /// AddBsFunction calls. Adding a name here without a matching method makes the constructor
        /// throw.
        /// </summary>
        public InternalBsActionStore()
        {
            // The dictionary is created before any AddBsFunction call because that helper adds to
            // it directly.
            this.InternalBsActions = new Dictionary<string, InternalBSAction>();
            // Each name has to match a private static method below exactly, including case.
            // Dictionary.Add throws ArgumentException on a duplicate key, so registering a name
            // twice also breaks construction.
            this.AddBsFunction("SetProperty");
            this.AddBsFunction("CreateInstallationSetInstanceProduct");
            this.AddBsFunction("RCPHIL");
            this.AddBsFunction("XILAPI");
            this.AddBsFunction("General");
            this.AddBsFunction("SYNECT");
            this.AddBsFunction("AutomationDesk");
            this.AddBsFunction("InstallMSIFile");
            this.AddBsFunction("ExecuteSetupExe");
            this.AddBsFunction("InstallGlobalResources");
            this.AddBsFunction("RepairModifyCascadedSetup");
            this.AddBsFunction("ConfigurePredefinedInstallationSetInfo");
            this.AddBsFunction("ConfigurePredefinedInstallationSetProductEntry");
            this.AddBsFunction("SystemDesk");
            this.AddBsFunction("ModelCompare");
            this.AddBsFunction("TargetLink");
            this.AddBsFunction("RepairMSIFile");
            this.AddBsFunction("ISIRemoveProductEntry");
            this.AddBsFunction("ControlDesk");
            this.AddBsFunction("RTT");
            this.AddBsFunction("PythonExtensions");
            this.AddBsFunction("RunBootstrapperSetup");
            this.AddBsFunction("PrepareUpdateBsMsi");
            this.AddBsFunction("ForceReboot");
            this.AddBsFunction("SetProductInstalledFlagISIxml");
            this.AddBsFunction("DeleteProductConfig");
            this.AddBsFunction("ConfigureNewestPreferredMatlabForProduct");
            this.AddBsFunction("AddAllCompatibleMatlabConnectionsForProduct");
            this.AddBsFunction("RemoveMatlabConnectionsForProduct");

            // Runs last so it sees the complete dictionary; if it throws, no store object is
            // produced.
            this.FindAllMethods();
        }

        #endregion

        #region Private Helpers
        /// <summary>
        /// Checks that each registered action name has a non-public static method with the same
        /// name on the runtime type. It logs every missing name first and throws once at the end,
        /// so a single run reports all gaps. Matching uses ordinal string.Equals, so "setProperty"
        /// would not match SetProperty. Only names are compared; parameter lists are not checked
        /// here.
        /// </summary>
        private void FindAllMethods()
        {
            bool bFaultyMethod = false;
            // The flags select non-public static methods, the same set that ExecuteFunction
            // searches, so a name that passes here can also be found there.
            MethodInfo[] methodInfos = GetType().GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
            foreach (KeyValuePair<String, InternalBSAction> curInternalBsAction in this.InternalBsActions)
            {
                if (!methodInfos.Any(mI => mI.Name.Equals(curInternalBsAction.Key)))
                {
                    Logger.Instance.LogErrorMessage("Method  <{0}> defined in Dictionary InternalBsActionStore.InternalBsActions but not implemented in InternalBsActionStore! Check is Case-sensitive!", curInternalBsAction.Key);
                    // The flag defers the throw so the loop keeps logging any further missing
                    // names.
                    bFaultyMethod = true;
                }
            }
            if (bFaultyMethod)
            {
                // A single exception covers all missing names; the details are in the error log
                // lines written above.
                throw new NotImplementedException("Method is missing! Check InternalBsActionStore.");
            }
            Logger.Instance.LogTraceMessage("All methods from Dictionary InternalBsActionStore.InternalBsActions found in InternalBsActionStore");

        }

        /// <summary>
        /// Creates the dictionary entry for one action, using the name both as key and to build the
        /// InternalBSAction.
        /// </summary>
        private void AddBsFunction(string actionName)
        {
            this.InternalBsActions.Add(actionName, new InternalBSAction(actionName));
        }

        #endregion

        #region Public Functions
        /// <summary>
        /// Registered action names mapped to their InternalBSAction objects, filled by the
        /// constructor. ExecuteFunction does not consult this dictionary; it resolves names by
        /// reflection alone.
        /// </summary>
        public Dictionary<string, InternalBSAction> InternalBsActions { get; internal set; }
        /// <summary>
        /// Runs the private static method named actionname with args and returns its result text
        /// through result. The lookup is case-sensitive. Success is the method's bool return. A
        /// missing method, an exception or a false return all count as failure: result is logged
        /// and ErrorState.InternalBSActionStoreErrorLevel_5 is set to -10000. A later success does
        /// not reset that level.
        /// </summary>
        public static void ExecuteFunction(string actionname, string args, out string result)
        {
            bool bRet = false;
            // This is the text the caller sees when no method was found or the invoked method
            // threw, because in those cases par[1] is never read back.
            result = "Not defined";
            // Reflection passes out parameters through the argument array: Invoke writes the
            // method's out value into par[1], which is why the array element, not the local, is
            // read afterwards.
            object[] par = { args, result };
            try
            {
                // Resolves to InternalBsActionStore, the type that declares this method and the
                // action methods.
                Type thisType = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType;
                Logger.Instance.LogTraceMessage("Searching method: {0}", actionname);
                // With these flags only non-public static methods are found, so a public method of
                // the same name would not be. If two overloads shared a name, GetMethod would
                // throw AmbiguousMatchException, and the catch below would turn that into a
                // failure.
                MethodInfo someMethod = thisType.GetMethod(actionname,
                BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod);
                if (someMethod != null)
                {
                    Logger.Instance.LogTraceMessage("Entering Execute method: {0}", actionname);
                    // The cast to bool holds because the action methods return bool. An exception
                    // inside an action arrives wrapped in TargetInvocationException and lands in
                    // the catch below.
                    bRet = (bool)someMethod.Invoke(null, par);
                    // Copies the out value the action wrote back to the caller's result.
                    result = (string)par[1];
                }
                else
                {
                    Logger.Instance.LogErrorMessage("Method not found in InternalBsActionStore: {0}", actionname);
                    bRet = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogErrorException(ex);
                bRet = false;
            }
            if (true == bRet)
            {
                Logger.Instance.LogInfoMessage("Internal bootstrapper action executable {0} succeeded.", actionname);
            }
            else
            {
                // Records the failure in the shared error state so that later stages can see an
                // internal action failed.
                ErrorState.InternalBSActionStoreErrorLevel_5 = -10000;
                Logger.Instance.LogErrorMessage("Internal bootstrapper action executable {0} fails. Error message: {1}", actionname, result);
            }
        }

        #endregion
        #region Internal Bootstrapper Functions

        #region execute functions
        /// <summary>
        /// Stores a name/value pair in the global property store. Both name and value have to be
        /// present with a first value, and only the first value of each is used. Example: name
        /// MYPROP and value 1 store MYPROP = 1, which any later action reading Globals.Properties
        /// then sees.
        /// </summary>
        static private bool SetProperty(string args, out string result)
        {
            result = string.Empty;
            Logger.Instance.LogTraceMessage("Executing SetProperty method");
            // The argument string is split on ';' and the parts are handed to CmdArgParser; a key
            // that was not supplied reads as null.
            CmdArgParser argParser = new CmdArgParser(args.Split(';'));
            // Both the key and its first value have to be non-null; this check pattern is repeated
            // for each required key in the actions below.
            if (null == argParser["name"] || null == argParser["name"][0])
            {
                result = "No parameter name issued.";
                return false;
            }
            if (null == argParser["value"] || null == argParser["value"][0])
            {
                result = "No parameter value issued.";
                return false;
            }

            Globals.Properties.AddProperty(argParser["name"][0].ToString(), argParser["value"][0].ToString());
            return true;
        }
        /// <summary>
        /// Constructs an InstallationSetInstanceProduct from the raw argument string. The work
        /// happens in that constructor, so the object itself is discarded. Only
        /// InstallationSetInstanceProductException becomes a false result here; any other exception
        /// reaches ExecuteFunction's catch, which leaves result as "Not defined".
        /// </summary>
        static private bool CreateInstallationSetInstanceProduct(string args, out string result)
        {
            result = string.Empty;
            Logger.Instance.LogTraceMessage("Executing CreateInstallationsetInstanceProduct method");
            try
            {
                new InstallationSetInstanceProduct( args);
            }
            catch (InstallationSetInstanceProductException ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Dispatches the RTT subcommands RemoveMaintenanceShortcut, CleanupRtt and ConfigureRtt by
        /// a case-insensitive prefix of args. Each needs ver. CleanupRtt and ConfigureRtt also read
        /// the x64 and Python36 flags, which count as set whenever the key is present at all.
        /// Example: ConfigureRtt with ver and x64 but no Python36 calls ConfigureRtt(ver, true,
        /// false). An unknown prefix returns false with an empty result.
        /// </summary>
        static private bool RTT(string args, out string result)
        {
            result = string.Empty;
            // Empty args fail with an explicit message instead of falling through to the
            // unknown-subcommand false.
            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }
            if (args.StartsWith("RemoveMaintenanceShortcut", System.StringComparison.OrdinalIgnoreCase))
            {
                // The full argument string, subcommand word included, is split on ';' and parsed.
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["ver"] || null == argParser["ver"][0])
                {
                    result = "No parameter ver issued.";
                    return false;
                }
                try
                {
                    RealTimeTesting.RemoveMaintenanceShortcut(argParser["ver"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            if (args.StartsWith("CleanupRtt", System.StringComparison.OrdinalIgnoreCase))
            {
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["ver"] || null == argParser["ver"][0])
                {
                    result = "No parameter ver issued.";
                    return false;
                }
                bool x64 = false;
                // Only presence is tested, so x64 is switched on even when it is given without a
                // value.
                if (null != argParser["x64"])
                {
                    x64 = true;
                }
                bool isPython36 = false;
                // If Python36 is absent, isPython36 stays false, which the log line reports as the
                // Python 3.9 case.
                if (argParser["Python36"] != null)
                {
                    Logger.Instance.LogTraceMessage("Configure for Python 3.6.");
                    isPython36 = true;
                }
                else
                    Logger.Instance.LogTraceMessage("Configure for Python 3.9.");

                try
                {
                    RealTimeTesting.CleanupRtt(argParser["ver"][0].ToString(), x64, isPython36);
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Parsed exactly like CleanupRtt; only the extra x64 log line and the RealTimeTesting
            // call differ.
            if (args.StartsWith("ConfigureRtt", System.StringComparison.OrdinalIgnoreCase))
            {
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["ver"] || null == argParser["ver"][0])
                {
                    result = "No parameter ver issued.";
                    return false;
                }
                bool x64 = false;
                if (null != argParser["x64"])
                {
                    Logger.Instance.LogTraceMessage("Configure 64-bit.");
                    x64 = true;
                }
                bool isPython36 = false;
                if( argParser["Python36"] != null)
                {
                    Logger.Instance.LogTraceMessage("Configure for Python 3.6.");
                    isPython36 = true;
                }
                else
                    Logger.Instance.LogTraceMessage("Configure for Python 3.9.");

                try
                {
                    RealTimeTesting.ConfigureRtt(argParser["ver"][0].ToString(), x64, isPython36);
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Configures AutomationDesk for install or removal, depending on whether args starts with
        /// ConfigureInstall or ConfigureRemove (case-insensitive). The static
        /// ConfigureAutomationDesk receives the literal "install" or "remove". Any other args gives
        /// false with an empty result, and no length check comes before the prefix tests.
        /// </summary>
        static private bool AutomationDesk(string args, out string result)
        {
            result = string.Empty;
            AutomationDesk automationdesk = new AutomationDesk();

            if (args.StartsWith("ConfigureInstall", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                try
                {  
                    InternalBSFunctions.AutomationDesk.ConfigureAutomationDesk("install");
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            if (args.StartsWith("ConfigureRemove", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                try
                {  
                    InternalBSFunctions.AutomationDesk.ConfigureAutomationDesk("remove");
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Dispatches many general setup tasks by a case-insensitive prefix of args. Branches are
        /// tested in order and the first matching prefix wins, so a new subcommand whose name
        /// starts with an existing one has to be placed before it. Most branches parse
        /// ';'-separated arguments, require certain keys, call one method on a General instance and
        /// turn exceptions into false with the message. If no prefix matches, false is returned
        /// with an empty result.
        /// </summary>
        static private bool General(string args, out string result)
        {
            result = string.Empty;
            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }
            // One General instance serves whichever branch runs.
            General general = new General();

            // Needs exe and desc. name is optional and falls back to desc. The final entry name
            // has the product display name appended in parentheses. Example: desc "Server" with no
            // name and DisplayName "Suite" gives "Server (Suite)".
            if (args.StartsWith("AddToFirewall", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["exe"] || null == argParser["exe"][0])
                {
                    result = "No parameter exe issued.";
                    return false;
                }
                if (null == argParser["desc"] || null == argParser["desc"][0])
                {
                    result = "No parameter desc issued.";
                    return false;
                }

                string firewallEntryName = null;
                // Any exception while reading the optional name is swallowed, which leaves
                // firewallEntryName null so that the desc fallback below applies.
                try
                {
                    if ((null != argParser["name"]) && (null != argParser["name"][0]))
                    {
                        firewallEntryName = argParser["name"][0].ToString();
                    }
                }
                catch
                {
                }

                try
                {
                    // An empty name is treated the same as one that was not supplied.
                    if (String.IsNullOrEmpty(firewallEntryName))
                    {
                        firewallEntryName = argParser["desc"][0].ToString();
                    }
                    string displayName = String.Empty;
                    // The display name comes from the global info store; TryGetValue does not
                    // throw when the key is absent.
                    Globals.InfoStore.Info.TryGetValue("DisplayName", out displayName);
                    firewallEntryName = firewallEntryName + " (" + displayName +")";

                    // The executable path, the composed entry name and the description are passed
                    // in that order.
                    general.ConfigureFirewall(argParser["exe"][0].ToString(), firewallEntryName, argParser["desc"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Creates the directory given by folder through General.CreateDirectory; any exception
            // becomes false with its message.
            if (args.StartsWith("CreateFolder", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["folder"] || null == argParser["folder"][0])
                {
                    result = "No parameter folder issued.";
                    return false;
                }

                try
                {
                    general.CreateDirectory(argParser["folder"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Deletes the directory given by folder through General.DeleteDirectory, with the same
            // validation and error handling as CreateFolder.
            if (args.StartsWith("DeleteFolder", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["folder"] || null == argParser["folder"][0])
                {
                    result = "No parameter folder issued.";
                    return false;
                }
                try
                {
                    general.DeleteDirectory(argParser["folder"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Hands folder to General.CreateInitialConfigDir; what that directory receives is
            // decided by the helper.
            if (args.StartsWith("CreateInitialConfigDir", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["folder"] || null == argParser["folder"][0])
                {
                    result = "No parameter folder issued.";
                    return false;
                }
                try
                {
                    general.CreateInitialConfigDir(argParser["folder"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Counterpart of CreateInitialConfigDir, taking the same folder key.
            if (args.StartsWith("DeleteInitialConfigDir", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["folder"] || null == argParser["folder"][0])
                {
                    result = "No parameter folder issued.";
                    return false;
                }
                try
                {
                    general.DeleteInitialConfigDir(argParser["folder"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Takes no parameters; any text after the prefix is ignored.
            if (args.StartsWith("CheckInstallationSetInstance", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                try
                {
                    general.CheckInstallationSetInstance();
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Requires both name and menufolder. Unlike the RTT branch with the same name, this
            // one goes through the General helper and takes a menu folder instead of a version.
            if (args.StartsWith("RemoveMaintenanceShortcut", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["name"] || null == argParser["name"][0])
                {
                    result = "Shortcut name missing.";
                    return false;
                }
                if (null == argParser["menufolder"] || null == argParser["menufolder"][0])
                {
                    result = "Menufolder missing.";
                    return false;
                }
                try
                {
                    general.RemoveMaintenanceShortcut(argParser["name"][0].ToString(), argParser["menufolder"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Takes no parameters and delegates all target-directory logic to the helper.
            if (args.StartsWith("CleanupTargetdirOnUninstall", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                try
                {
                    general.CleanupTargetdirOnUninstall();
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Copies the standard EULA files into folder. This prefix and CopyEULAFile do not
            // begin each other, so the order of the two branches does not affect matching.
            if (args.StartsWith("CopyStandardEULAFiles", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["folder"] || null == argParser["folder"][0])
                {
                    result = "Folder name missing.";
                    return false;
                }
                try
                {
                    general.CopyStandardEULAFiles(argParser["folder"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // file, folder, shortcut and description are all required and are checked in that
            // order; the first one absent decides the error text.
            if (args.StartsWith("CopyEULAFile", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["file"] || null == argParser["file"][0])
                {
                    result = "File name missing.";
                    return false;
                }
                if (null == argParser["folder"] || null == argParser["folder"][0])
                {
                    result = "Folder name missing.";
                    return false;
                }
                if (null == argParser["shortcut"] || null == argParser["shortcut"][0])
                {
                    result = "Shortcut name missing.";
                    return false;
                }
                if (null == argParser["description"] || null == argParser["description"][0])
                {
                    result = "Description missing.";
                    return false;
                }
                try
                {
                    general.CopyEULAFile(argParser["file"][0].ToString(), argParser["folder"][0].ToString(),
                                         argParser["shortcut"][0].ToString(), argParser["description"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Writes the install state of every feature into the installation set through
            // General.SetInstallationSet, but only when property
            // _BsConfigureInstallationSetInstance is "1"; otherwise it returns true without doing
            // anything. The mapping file defaults to Mapping.xml in MsiSearchPath unless
            // MappingXmlPath is given.
            if (args.StartsWith("SetInstallationSet", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                // Read before argument parsing and compared with "1" below to decide whether any
                // work happens.
                string bsConfigureInstallationSetInstance = Globals.Properties.GetProperty("_BsConfigureInstallationSetInstance");
                string mappingXmlPath = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if ((null != argParser["MappingXmlPath"]) && (null != argParser["MappingXmlPath"][0]))
                {
                    mappingXmlPath = argParser["MappingXmlPath"][0].ToString();
                }
                else
                {
                    mappingXmlPath = Path.Combine(Globals.Properties.GetProperty("MsiSearchPath"), "Mapping.xml");
                }

                if (bsConfigureInstallationSetInstance.Equals("1"))
                {
                    try
                    {
                        // Collects the package GUID of every feature, not only the selected ones,
                        // so the installation set covers all packages.
                        ICollection<Guid> coll = new Collection<Guid>();
                        coll.Clear();
                        foreach (var item in Globals.Features.Features)
                        {
                            coll.Add(item.PackageGuid);
                        }
                        ArrayList resultArrayList = new ArrayList();

                        // Each entry added to resultArrayList is a two-element array holding the
                        // package name and an install-state string.
                        foreach (Guid id in coll)
                        {
                            // show up installed products for repair process ( install_state = 1 or 2)

                            if (null != Globals.Properties.GetProperty("_BsRepair") &&
                                Globals.Properties.GetProperty("_BsRepair").Equals("1"))
                            {
                                // In repair mode (_BsRepair is "1") the state is reduced to a
                                // flag: "1" and "2" become "1", anything else becomes "0".
                                // Example: a package whose state resolves to "2" is recorded as
                                // [name, "1"], one resolving to "3" as [name, "0"].
                                if (VariablePattern.ReplaceFeatureInstallState(Globals.Features.PackageTree.GetPackageByGuid(id).Name).Equals("1") ||
                                    VariablePattern.ReplaceFeatureInstallState(Globals.Features.PackageTree.GetPackageByGuid(id).Name).Equals("2"))
                                {
                                    string[] curArrayRes = new string[]
                                                               {
                                                                   Globals.Features.PackageTree.GetPackageByGuid(id).Name,
                                                                   "1"
                                                               };
                                    resultArrayList.Add(curArrayRes);
                                }
                                else
                                {
                                    string[] curArrayRes = new string[]
                                                               {
                                                                   Globals.Features.PackageTree.GetPackageByGuid(id).Name,
                                                                   "0"
                                                               };
                                    resultArrayList.Add(curArrayRes);
                                }
                            }
                            else
                            {

                                // Outside repair mode the resolved install state is passed on
                                // unchanged.
                                string[] curArrayRes = new string[]
                                                           {
                                                               Globals.Features.PackageTree.GetPackageByGuid(id).Name,
                                                               VariablePattern.ReplaceFeatureInstallState(Globals.Features.PackageTree.GetPackageByGuid(id).Name)
                                                           };
                                resultArrayList.Add(curArrayRes);
                            }
                        }
                        // With no features, General.SetInstallationSet is never called and the
                        // branch still reports success.
                        if (resultArrayList.Count > 0)
                        {
                            // ArrayList.ToArray(typeof(string[])) yields a string[][] at runtime,
                            // and the as-cast exposes it as the jagged array the helper expects.
                            string[][] curResult = resultArrayList.ToArray(typeof(string[])) as string[][];
                            general.SetInstallationSet(curResult, mappingXmlPath);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        result = ex.Message;
                        return false;
                    }
                }
                return true;
            }
            // Deletes decrypted archives only for selected packages whose install state resolves
            // to "3". Example: of three selected packages with states "1", "3" and "3", the latter
            // two names are passed. If no package matches, the helper is not called and the branch
            // succeeds.
            if (args.StartsWith("DeleteDecryptedArchives", System.StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    ICollection<Guid> selectedPackages = Globals.Features.SelectedPackageGuids;
                    ArrayList resultArrayList = new ArrayList();
                    foreach (Guid id in selectedPackages)
                    {
                        if (VariablePattern.ReplaceFeatureInstallState(Globals.Features.PackageTree.GetPackageByGuid(id).Name).Equals("3"))
                        {
                            resultArrayList.Add(Globals.Features.PackageTree.GetPackageByGuid(id).Name);
                        }
                    }

                    string mappingXmlPath = string.Empty;
                    mappingXmlPath = Path.Combine(Globals.Properties.GetProperty("MsiSearchPath"), "Mapping.xml");
                    // Only the first location is tested for existence; the
                    // InstalledBootstrapperPath fallback is used without a further check.
                    if (!File.Exists(mappingXmlPath))
                    {
                        mappingXmlPath = Path.Combine(Globals.Properties.GetProperty("InstalledBootstrapperPath"), "Mapping.xml");
                    }

                    if (resultArrayList.Count > 0)
                    {
                        string[] curResult = resultArrayList.ToArray(typeof(string)) as string[];
                        general.DeleteDecryptedArchives(curResult, mappingXmlPath);
                    }
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Removes the value named by valueName through the General helper.
            if (args.StartsWith("DeleteARPValue",System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["valueName"] || null == argParser["valueName"][0])
                {
                    result = "valueName name missing.";
                    return false;
                }
                try
                {
                    general.DeleteARPValue(argParser["valueName"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Deletes the single file given by file through General.DeleteFile.
            if (args.StartsWith("DeleteFile", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["file"] || null == argParser["file"][0])
                {
                    result = "File name missing.";
                    return false;
                }
                try
                {
                    general.DeleteFile(argParser["file"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Needs zipFile and target, which are passed to General.ExtractZipFile in that order.
            if (args.StartsWith("ExtractZipFile", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["zipFile"] || null == argParser["zipFile"][0])
                {
                    result = "Zip file missing.";
                    return false;
                }
                if (null == argParser["target"] || null == argParser["target"][0])
                {
                    result = "Target director missing.";
                    return false;
                }
                try
                {
                    general.ExtractZipFile(argParser["zipFile"][0].ToString(), argParser["target"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Passes extension to the helper, which decides which files in the target directory
            // match.
            if (args.StartsWith("CleanupFilesInTargetDir", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["extension"] || null == argParser["extension"][0])
                {
                    result = "Extension missing.";
                    return false;
                }
                try
                {
                    general.CleanupFilesInTargetDir(argParser["extension"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Needs basekey and key. is64bit is optional and becomes true only when its first
            // value is exactly "1". Example: is64bit given as "true" leaves the flag false.
            if (args.StartsWith("DeleteHKLMRegKeyWithoutSubkeys", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                bool is64bit = false;

                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["basekey"] || null == argParser["basekey"][0])
                {
                    result = "Basekey missing.";
                    return false;
                }
                if (null == argParser["key"] || null == argParser["key"][0])
                {
                    result = "key missing.";
                    return false;
                }
                if ((null != argParser["is64bit"]) && (null != argParser["is64bit"][0]))
                {
                    if (argParser["is64bit"][0].ToString().Equals("1"))
                    {
                        is64bit = true;
                    }
                }
                try
                {
                    general.DeleteHKLMRegKeyWithoutSubkeys(argParser["basekey"][0].ToString(), argParser["key"][0].ToString(), is64bit);
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }

            // Accepts several dirToDelete values and handles each in turn, logging and skipping
            // empty ones. Exceptions from Filesystem.DeleteEmptyDirectoryRecursive are not caught
            // here, so one failing directory stops the loop and ExecuteFunction reports failure
            // with result "Not defined".
            if (args.StartsWith("RemoveEmptyDirectoryRecursive", System.StringComparison.OrdinalIgnoreCase))
            {
                // do some argument parsing
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));

                if ( null == argParser["dirToDelete"]  || null == argParser["dirToDelete"][0])
                {
                    string errMessage = "At least one directory to be deleted has to be specified as parameter.";
                    Logger.Instance.LogErrorMessage(errMessage);
                    result = errMessage;
                    return false;
                }

                // Iterates every value under dirToDelete, not only the first value that the other
                // branches use.
                foreach (string folderToDelete in argParser["dirToDelete"])
                {
                    if (string.IsNullOrEmpty(folderToDelete))
                    {
                        Logger.Instance.LogErrorMessage("Ignoring empty supplied directory name.");
                        continue;
                    }
                    Filesystem.DeleteEmptyDirectoryRecursive(folderToDelete);
                }

                return true;
            }
            // Sets the read-only flag on FileName and fails with a message if the file does not
            // exist. FileInfo.Exists is false for a directory, so a directory path also fails
            // here.
            if (args.StartsWith("SetReadonlyFlagToFile", System.StringComparison.OrdinalIgnoreCase))
            {
                // do some argument parsing
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));

                if (null == argParser["FileName"] || null == argParser["FileName"][0])
                {
                    string errMessage = "The Parameter FileName is mandatory.";
                    Logger.Instance.LogErrorMessage(errMessage);
                    result = errMessage;
                    return false;
                }
                string fileName = argParser["FileName"][0].ToString();
                var file = new FileInfo(fileName);
                if (file.Exists)
                {
                    Filesystem.SetReadonlyFlagToFile(fileName);
                }
                else
                {
                    string errMessage = "The Path does not exist";
                    Logger.Instance.LogErrorMessage(errMessage);
                    result = errMessage;
                    return false;
                }
                return true;
            }

            // Reached when no prefix matched; result is still empty, so ExecuteFunction logs a
            // failure with an empty message.
            return false;
        }
        /// <summary>
        /// Supports only InstallSYNECTServerMsSql, which needs Shortversion. Success means the
        /// helper returned 0; any other return value, or an unknown subcommand, gives false with an
        /// empty result.
        /// </summary>
        static private bool SYNECT(string args, out string result)
        {
            result = string.Empty;
            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }
            if (args.StartsWith("InstallSYNECTServerMsSql", System.StringComparison.OrdinalIgnoreCase))
            {
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if ((null == argParser["Shortversion"]) || (null == argParser["Shortversion"][0]))
                {
                    result = "Shortversion name missing.";
                    return false;
                }
                if (InternalBSFunctions.SYNECT.InstallSYNECTServerMsSql(argParser["Shortversion"][0].ToString()) == 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Dispatches tasks on an RCPHIL helper instance. The first three subcommands have to equal
        /// args exactly (ignoring case), so appending any parameter to them makes them fall through
        /// to false. The later ones match by prefix and parse ';'-separated parameters:
        /// MasterSetupReg needs programFolder and release, RemoveMasterSetupReg only release.
        /// </summary>
        static private bool RCPHIL(string args, out string result)
        {
            result = string.Empty;
            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }

            RCPHIL rcpHil = new RCPHIL();

            // Equals rather than StartsWith: args has to be exactly CreateConfigWorkDir, in any
            // case, for this branch to run.
            if (args.Equals("CreateConfigWorkDir", System.StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    rcpHil.CreateConfigWorkDir();
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            if (args.Equals("SetEnvironment", System.StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    rcpHil.SetEnvironment();
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            if (args.Equals("SetASMEnvironment", System.StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    rcpHil.SetASMEnvironment();
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Neither MasterSetupReg nor RemoveMasterSetupReg begins the other, so their order
            // does not affect matching.
            if (args.StartsWith("MasterSetupReg", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["programFolder"] || null == argParser["programFolder"][0])
                {
                    result = "No parameter programFolder issued.";
                    return false;
                }
                if (null == argParser["release"] || null == argParser["release"][0])
                {
                    result = "No parameter release issued.";
                    return false;
                }
                try
                {
                    rcpHil.MasterSetupReg(argParser["programFolder"][0].ToString(), argParser["release"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            if (args.StartsWith("RemoveMasterSetupReg", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["release"] || null == argParser["release"][0])
                {
                    result = "No parameter release issued.";
                    return false;
                }
                try
                {
                    rcpHil.RemoveMasterSetupReg(argParser["release"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // CleanUpUninstall and DeactivateTornetecSet take no parameters and only wrap the
            // helper call.
            if (args.StartsWith("CleanUpUninstall", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                try
                {
                    rcpHil.CleanUpUninstall();
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            if (args.StartsWith("DeactivateTornetecSet", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                try
                {
                    rcpHil.DeactivateTornetecSet();
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }


            return false;
        }
        /// <summary>
        /// Supports only ConfigureImplementationManifest, which needs file and path and passes them
        /// to XILAPI.ConfigureIMF; anything else returns false with an empty result.
        /// </summary>
        static private bool XILAPI(string args, out string result)
        {
            result = string.Empty;
            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }
            XILAPI xilapi = new XILAPI();
            if (args.StartsWith("ConfigureImplementationManifest", System.StringComparison.OrdinalIgnoreCase))
            {
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["file"] || null == argParser["file"][0])
                {
                    result = "No parameter file issued.";
                    return false;
                }
                if (null == argParser["path"] || null == argParser["path"][0])
                {
                    result = "No parameter path issued.";
                    return false;
                }
                try
                {
                    xilapi.ConfigureIMF(argParser["file"][0].ToString(), argParser["path"][0].ToString());
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            return false;

        }
        /// <summary>
        /// Installs one MSI named by file through InternalMSIHelper, optionally with up to five
        /// additional files, a target directory, a forcerepair flag and a bscmd command line. Only
        /// InternalMSIHelperException becomes a false result here; other exceptions reach
        /// ExecuteFunction's catch.
        /// </summary>
        static private bool InstallMSIFile(string args, out string result)
        {
            result = string.Empty;
            if (args.Length < 1)
            {
                result = "No arguments given. Action will not be executed.";
                return false;
            }
            try
            {
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));

                if ((null == argParser["file"]) || (null == argParser["file"][0]))
                {
                    result = "No file parameter supplied.";
                    return false;
                }
                string singleMsi = argParser["file"][0].ToString();

                // There are always five slots: additionalFile1 to additionalFile5 map to indexes 0
                // to 4, and absent ones hold an empty string rather than null, so each position
                // matches its key number. Example: only additionalFile3 given yields ["", "",
                // value, "", ""] and a counter of 1.
                string[] additionalFiles = new string[5];
                int additionalFileCounter = 0;

                if ((null != argParser["additionalFile1"]) && (null != argParser["additionalFile1"][0]))
                {
                    additionalFiles[0] = argParser["additionalFile1"][0].ToString();
                    additionalFileCounter++;
                }
                else
                {
                    additionalFiles[0] = string.Empty;
                }

                if ((null != argParser["additionalFile2"]) && (null != argParser["additionalFile2"][0]))
                {
                    additionalFiles[1] = argParser["additionalFile2"][0].ToString();
                    additionalFileCounter++;
                }
                else
                {
                    additionalFiles[1] = string.Empty;
                }

                if ((null != argParser["additionalFile3"]) && (null != argParser["additionalFile3"][0]))
                {
                    additionalFiles[2] = argParser["additionalFile3"][0].ToString();
                    additionalFileCounter++;
                }
                else
                {
                    additionalFiles[2] = string.Empty;
                }

                if ((null != argParser["additionalFile4"]) && (null != argParser["additionalFile4"][0]))
                {
                    additionalFiles[3] = argParser["additionalFile4"][0].ToString();
                    additionalFileCounter++;
                }
                else
                {
                    additionalFiles[3] = string.Empty;
                }

                if ((null != argParser["additionalFile5"]) && (null != argParser["additionalFile5"][0]))
                {
                    additionalFiles[4] = argParser["additionalFile5"][0].ToString();
                    additionalFileCounter++;
                }
                else
                {
                    additionalFiles[4] = string.Empty;
                }

                // The counter only controls logging; when it is above zero, all five slots are
                // logged, empty ones included.
                if (additionalFileCounter > 0)
                {
                    Logger.Instance.LogTraceMessage("{0} additional files supplied.", additionalFileCounter);
                    for( int iCounter = 0; iCounter < 5; iCounter++)
                    {
                        Logger.Instance.LogTraceMessage("#{0}: \"{1}\".", (iCounter + 1), additionalFiles[iCounter]);
                    }
                }

                // targetdir and bscmd are optional and stay empty strings when not supplied.
                string targetdir = string.Empty;
                if ((null != argParser["targetdir"]) && (null != argParser["targetdir"][0]))
                {
                    targetdir = argParser["targetdir"][0].ToString();
                }

                bool forceRepairAfterUpdate = false;
                // forcerepair is a presence flag; its value is not read.
                if (null != argParser["forcerepair"])
                {
                    forceRepairAfterUpdate = true;
                }
                string commandLine = string.Empty;
                if ((null != argParser["bscmd"]) && (null != argParser["bscmd"][0]))
                {
                    commandLine = argParser["bscmd"][0].ToString();
                }
                InternalMSIHelper msiHelper = new InternalMSIHelper();
                msiHelper.InstallSingleMSIFile(singleMsi, additionalFiles, targetdir, forceRepairAfterUpdate, false, commandLine);
            }
            catch (InternalMSIHelperException ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a [package name, install state] pair for every feature and passes them to
        /// GlobalResourcesSetups.InstallGlobalResources. Args equal to "Debug" (ignoring case) turn
        /// on debug mode; any other args are ignored. In modify mode (_BsModify is "1") the
        /// Cascaded_InstallationManager package is forced to state "1" whatever its resolved state.
        /// </summary>
        static private bool InstallGlobalResources(string args, out string result)
        {
            result = string.Empty;
            bool debug = false;
            if (!string.IsNullOrEmpty(args))
            {
                if (args.Equals("Debug", System.StringComparison.OrdinalIgnoreCase))
                {
                    debug = true;
                }
            }
            try
            {
                ICollection<Guid> coll = new Collection<Guid>();
                foreach (var item in Globals.Features.Features)
                {
                    coll.Add(item.PackageGuid);
                }
                ArrayList resultArrayList = new ArrayList();

                foreach (Guid id in coll)
                {
                    string[] curArrayRes = null;
                    // Example: with _BsModify "1", Cascaded_InstallationManager resolving to "0"
                    // is still passed as [Cascaded_InstallationManager, "1"]; other packages keep
                    // their resolved state.
                    if (Globals.Features.PackageTree.GetPackageByGuid(id).Name.Equals("Cascaded_InstallationManager") &&
                        (null != Globals.Properties.GetProperty("_BsModify")) &&
                        Globals.Properties.GetProperty("_BsModify").Equals("1"))
                    {
                        curArrayRes = new string[] 
                                      { 
                                          Globals.Features.PackageTree.GetPackageByGuid(id).Name, "1" 

                                      };
                    }
                    else
                    {
                        curArrayRes = new string[]
                                          {
                                              Globals.Features.PackageTree.GetPackageByGuid(id).Name,
                                              VariablePattern.ReplaceFeatureInstallState(Globals.Features.PackageTree.GetPackageByGuid(id).Name)
                                          };
                    }
                    resultArrayList.Add(curArrayRes);
                }
                // Without any feature the helper is not called and the action still succeeds.
                if (resultArrayList.Count > 0)
                {
                    GlobalResourcesSetups.InstallGlobalResources(resultArrayList.ToArray(typeof(string[])) as string[][], debug);
                }
            }
            catch (System.Exception ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Runs the setup executable given by file with the command line given by args; both keys
        /// are required. The helper's bool is returned directly, so a false from it leaves result
        /// empty, and its exceptions are left to ExecuteFunction.
        /// </summary>
        static private bool ExecuteSetupExe(string args, out string result)
        {
            result = string.Empty;
            CmdArgParser argParser = new CmdArgParser(args.Split(';'));
            if (null == argParser["file"] || null == argParser["file"][0])
            {
                result = "No property file supplied.";
                return false;
            }
            if (null == argParser["args"] || null == argParser["args"][0])
            {
                result = "No value args supplied.";
                return false;
            }
            return GlobalResourcesSetups.ExecuteSetupExe(argParser["file"][0].ToString(), argParser["args"][0].ToString());
        }
        /// <summary>
        /// Repairs or modifies a cascaded setup. packagename, foldername and guid are required and
        /// are checked in that order. The presence of modify sets bIsModify, and otherwise it stays
        /// false. The helper's last argument is the constant false.
        /// </summary>
        static private bool RepairModifyCascadedSetup(String args, out String result)
        {
            result = String.Empty;
            bool bIsModify = false;

            CmdArgParser argParser = new CmdArgParser(args.Split(';'));

            if ((null == argParser["packagename"]) || (null == argParser["packagename"][0]))
            {
                result = "No property packagename supplied.";
                return false;
            }

            if ((null == argParser["foldername"]) || (null == argParser["foldername"][0]))
            {
                result = "No property foldername supplied.";
                return false;
            }

            if ((null == argParser["guid"]) || (null == argParser["guid"][0]))
            {
                result = "No value guid supplied.";
                return false;
            }

            if (null != argParser["modify"])
            {
                bIsModify = true;
            }

            try
            {
                GlobalResourcesSetups.RepairModifyCascadedSetup(argParser["packagename"][0].ToString(),
                    argParser["foldername"][0].ToString(), argParser["guid"][0].ToString(), bIsModify, false);
            }
            catch ( System.Exception ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Updates the predefined installation set info in an InstallationSetInstance XML file.
        /// Empty args is a no-op success. un and ver are required; sbn is optional and empty by
        /// default; file defaults to InstallationSet\Info\InstallationSetInstance.xml under
        /// DSTARGETDIR. The helper receives the file path, the short name and the version.
        /// </summary>
        static private bool ConfigurePredefinedInstallationSetInfo(string args, out string result)
        {
            result = string.Empty;
            if (args.Length <= 0)
            {
                return true;
            }
            try
            {

                // Arguments may be separated by spaces or ';': a ';' anywhere makes ';' the
                // delimiter, otherwise spaces are used. Example: "a b" splits into two parts,
                // while "a b;c" splits into "a b" and "c".
                char delimterChar = ' ';
                if (args.Contains(";"))
                {
                    delimterChar = ';';
                }
                CmdArgParser argParser = new CmdArgParser(args.Split(delimterChar));
                if ((null == argParser["un"]) || (null == argParser["un"][0]))
                {
                    result = "Missing parameter un for unique name";
                    return false;
                }
                string shortBsName = string.Empty;
                if ((null != argParser["sbn"]) && (null != argParser["sbn"][0]))
                {
                    shortBsName = argParser["sbn"][0].ToString();
                }
                if ((null == argParser["ver"]) || (null == argParser["ver"][0]))
                {
                    result = "Missing parameter version";
                    return false;
                }
                string filePath = string.Empty;
                if ((null == argParser["file"]) || (null == argParser["file"][0]))
                {
                    // GlobalProperties is reachable without qualification through the static
                    // import of PropertyStore.
                    filePath = Path.Combine(GlobalProperties.GetProperty("DSTARGETDIR"), "InstallationSet", "Info", "InstallationSetInstance.xml");
                }
                else
                {
                    filePath = argParser["file"][0].ToString();
                }
                string uniqueName = argParser["un"][0].ToString();
                string versionItem = argParser["ver"][0].ToString();
                InstallationSetInstance isi = new InstallationSetInstance();
                isi.AlterPredefinedInstallationSetInfoGlobalResource(filePath, shortBsName, versionItem);
            }
            catch (System.Exception ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Changes the product entry named by un through InstallationSetInstanceProduct; any
        /// exception becomes false with its message.
        /// </summary>
        static private bool ConfigurePredefinedInstallationSetProductEntry(string args, out string result)
        {
            result = string.Empty;
            CmdArgParser argParser = new CmdArgParser(args.Split(';'));
            if ((null == argParser["un"]) || (null == argParser["un"][0]))
            {
                result = "Parameter UniqueName missing.";
                return false;
            }
            try
            {

                string uniqueName = argParser["un"][0].ToString();
                Logger.Instance.LogTraceMessage("Altering Product entry for {0}.", uniqueName);

                InstallationSetInstanceProduct isHelper = new InstallationSetInstanceProduct();
                isHelper.ChangeProductEntry(uniqueName);
            }
            catch (System.Exception ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Configures the SystemDesk standard setup. Unlike most actions, args are split on spaces.
        /// install or remove has to be present and ver is required; if both install and remove are
        /// present, install wins. Only SystemDeskFunctionsException and ArgumentException are
        /// turned into false here.
        /// </summary>
        static private bool SystemDesk(string args, out string result)
        {
            result = string.Empty;
            try
            {
                CmdArgParser argParser = new CmdArgParser(args.Split(' '));
                Boolean bInstall = false;
                if ((null == argParser["install"]) && (null == argParser["remove"]))
                {
                    result = "Neither install nor remove have been specified as valid command.";
                    return false;
                }
                if ((null == argParser["ver"]) || (null == argParser["ver"][0]))
                {
                    result = "No parameter ver specified.";
                    return false;
                }
                if (null != argParser["install"])
                {
                    bInstall = true;
                }
                string strVersion = argParser["ver"][0].ToString();
                // A ver value that is present but empty becomes "3.0"; a ver that was not supplied
                // at all already failed above.
                if (String.IsNullOrEmpty(strVersion))
                {
                    strVersion = "3.0";
                }
                SystemDeskFunctions systemDesk = new SystemDeskFunctions();
                systemDesk.ConfigureSystemDeskStandard(bInstall, strVersion);
            }
            catch (SystemDeskFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }
            catch (ArgumentException ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Supports only CheckOldMOC; a ModelCompareFunctionsException becomes false with its
        /// message.
        /// </summary>
        static private bool ModelCompare(string args, out string result)
        {
            result = string.Empty;
            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }

            if (args.StartsWith("CheckOldMOC", System.StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    ModelCompareFunctions.CheckOldMOC();
                }
                catch (ModelCompareFunctionsException ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Supports only CheckOldTL; a TargetLinkFunctionsException becomes false with its message.
        /// </summary>
        static private bool TargetLink(string args, out string result)
        {
            result = string.Empty;
            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }
            if (args.StartsWith("CheckOldTL", System.StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    TargetLinkFunctions.CheckOldTL();
                }
                catch (TargetLinkFunctionsException ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Removes the product entry named by un from the installation set instance. Empty args is
        /// success without any work. NullReferenceException and
        /// InstallationSetInstanceProductException become false; other exceptions go to
        /// ExecuteFunction.
        /// </summary>
        static private bool ISIRemoveProductEntry(string args, out string result)
        {
            result = string.Empty;
            if (args.Length <= 0)
            {
                return true;

            }
            try
            {
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if ((null == argParser["un"]) || (null == argParser["un"][0]))
                {
                    result = "Missing parameter un.";
                    return false;
                }
                string uniqueName = argParser["un"][0].ToString();
                Logger.Instance.LogTraceMessage("UniqueName to remove: {0}", uniqueName);
                InstallationSetInstanceProduct isHelper = new InstallationSetInstanceProduct();
                isHelper.RemoveProductEntry(uniqueName);
            }
            catch (NullReferenceException ex)
            {
                result = ex.Message;
                return false;
            }
            catch (InstallationSetInstanceProductException ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Passes the whole argument string, unparsed, to InternalMSIHelper.RepairMsiFile.
        /// </summary>
        static private bool RepairMSIFile(string args, out string result)
        {
            result = string.Empty;
            try
            {
                InternalMSIHelper msiHelper = new InternalMSIHelper();
                msiHelper.RepairMsiFile(args);
            }
            catch (InternalMSIHelperException ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Handles ConfigureControlDesk and CDNGConfigureIn2softConfigXml. For ConfigureControlDesk
        /// exactly one of install, modify, repair and remove has to be present. install, modify and
        /// repair all map to the mode "install" and remove maps to "remove", and that mode is what
        /// ConfigureControlDeskNG receives.
        /// </summary>
        static private bool ControlDesk(string args, out string result)

        {
            result = string.Empty;
            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }
            if (args.StartsWith("ConfigureControlDesk", System.StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                try
                {
                    CmdArgParser argParser = new CmdArgParser(args.Split(';'));

                    if ((null == argParser["install"]) && (null == argParser["remove"]) &&
                        ( null == argParser["modify"] ) && ( null == argParser["repair"]))
                    {
                        result = "Exactly one of -install, -modify, -repair or -remove must be specified as parameter.";
                        return false;
                    }
                    // Each later flag fails if an earlier one already set the mode, which enforces
                    // the exactly-one rule. Example: install plus repair sets "install" at the
                    // install check, then the repair check sees a non-empty value and returns
                    // false.
                    string installStateValue = string.Empty;
                    if (null != argParser["install"])
                    {
                        installStateValue = "install";
                    }
                    if (null != argParser["modify"])
                    {
                        if (string.Empty != installStateValue)
                        {
                            result = "Only one of -install, -modify, -repair or -remove must be specified as parameter.";
                            return false;
                        }
                        installStateValue = "install";
                    }
                    if (null != argParser["repair"])
                    {
                        if (string.Empty != installStateValue)
                        {
                            result = "Only one of -install, -modify, -repair or -remove must be specified as parameter.";
                            return false;
                        }
                        installStateValue = "install";
                    }
                    if (null != argParser["remove"])
                    {
                        if (string.Empty != installStateValue)
                        {
                            result = "Only one of -install, -modify, -repair or -remove must be specified as parameter.";
                            return false;
                        }
                        installStateValue = "remove";
                    }

                    ControlDeskNGFunctions controlDeskHelper = new ControlDeskNGFunctions();
                    controlDeskHelper.ConfigureControlDeskNG(installStateValue);

                }
                catch (System.Exception ex)
                {
                    Logger.Instance.LogErrorMessage("Could not execute LocalConfigureControlDeskNG. Reason: \"{0}\".", ex.Message);
                    Logger.Instance.GetFullStackTrace(ex);
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Requires file. A file value that is present but empty is only logged, and the action
            // still returns true without touching the XML.
            if (args.StartsWith("CDNGConfigureIn2softConfigXml", System.StringComparison.OrdinalIgnoreCase))
            {
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null == argParser["file"] || null == argParser["file"][0])
                {
                    result = "No parameter file issued.";
                    return false;
                }
                try
                {
                    string fileParam = argParser["file"][0].ToString();
                    if (string.IsNullOrEmpty(fileParam))
                    {
                        Logger.Instance.LogErrorMessage("path to In2softConfig.xml must not be empty.");
                    }
                    else
                    {
                        ControlDeskNGFunctions controlDeskHelper = new ControlDeskNGFunctions();
                        controlDeskHelper.ConfigureIn2softConfigXml(fileParam);
                    }
                }
                catch (ControlDeskNGFunctionsException ex)
                {
                    Logger.Instance.LogErrorMessage("Could not execute ConfigureIn2softConfigXml. Reason: \"{0}\".", ex.Message);
                    Logger.Instance.GetFullStackTrace(ex);
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Configures or cleans up the Python extensions search path, or runs the general
        /// ConfigurePythonExtensions. The Python36 flag picks DSPYTHON36ROOT, otherwise
        /// DSPYTHON39ROOT, and the site-packages folder under that root is used; x64 only changes
        /// logging. ConfigurePythonExtensionsSearchPath is tested before ConfigurePythonExtensions
        /// because the latter is a prefix of the former and would otherwise capture both.
        /// </summary>
        static private bool PythonExtensions(string args, out string result)
        {
            result = string.Empty;
            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }
            if (args.StartsWith("ConfigurePythonExtensionsSearchPath", System.StringComparison.OrdinalIgnoreCase))
            {
                bool isPython36 = false;

                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if ( null != argParser["x64"])
                {
                    Logger.Instance.LogTraceMessage("Configure PythonExtensions x64 searchpath.");
                }
                if (argParser["Python36"] != null)
                {
                    isPython36 = true;
                    Logger.Instance.LogTraceMessage("Configure for Python 3.6.");
                }
                else
                    Logger.Instance.LogTraceMessage("Configure for Python 3.9.");

                try
                { 
                    string commonFilesSitepackageRoot = string.Empty;
                    string pythonInstallationRoot = string.Empty;
                    if (isPython36)
                    {
                        pythonInstallationRoot = Globals.Properties.GetProperty("DSPYTHON36ROOT");
                    }
                    else
                    {
                        pythonInstallationRoot = Globals.Properties.GetProperty("DSPYTHON39ROOT");
                    }
                    // If the root property is null, the configure branch throws a plain Exception.
                    // The catch below only takes ControlDeskNGFunctionsException, so
                    // ExecuteFunction records the failure with result "Not defined".
                    if (pythonInstallationRoot != null)
                    {
                        // Example: a root R gives R\Lib\site-packages as the folder whose search
                        // path is configured.
                        commonFilesSitepackageRoot = Path.Combine(pythonInstallationRoot, @"Lib\site-packages");
                    }
                    else
                    {
                        throw new Exception("No Python installation found!");
                    }
                    var pyExtensions = new PythonExtensionsFunctions();
                    pyExtensions.ConfigurePythonSearchPath(commonFilesSitepackageRoot);

                }
                catch (ControlDeskNGFunctionsException ex)
                {
                    Logger.Instance.LogErrorMessage("Caught exception executing ConfigurePythonSearchPath: \"{0}\".", ex.Message);
                    Logger.Instance.GetFullStackTrace(ex);
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            if (args.StartsWith("CleanUpPythonExtensionsSearchPath", System.StringComparison.OrdinalIgnoreCase))
            {
                bool isPython36 = false;
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if (null != argParser["x64"])
                {
                    Logger.Instance.LogTraceMessage("CleanUp PythonExtensions x64 searchpath.");
                }
                if (argParser["Python36"] != null)
                {
                    isPython36 = true;
                    Logger.Instance.LogTraceMessage("Configure for Python 3.6.");
                }
                else
                    Logger.Instance.LogTraceMessage("Configure for Python 3.9.");

                try
                {
                    string commonFilesSitepackageRoot = string.Empty;
                    string pythonInstallationRoot = string.Empty;
                    if (isPython36)
                    {
                        pythonInstallationRoot = Globals.Properties.GetProperty("DSPYTHON36ROOT");
                    }
                    else
                    {
                        pythonInstallationRoot = Globals.Properties.GetProperty("DSPYTHON39ROOT");
                    }
                    if (pythonInstallationRoot != null)
                    {
                        commonFilesSitepackageRoot = Path.Combine(pythonInstallationRoot, @"Lib\site-packages");
                    }
                    else
                    {
                        // Cleanup does not fail when the root is absent: it falls back to
                        // torneTec\Python27\Lib\site-packages under CommonFilesFolder.
                        commonFilesSitepackageRoot = Path.Combine(Globals.Properties.GetProperty("CommonFilesFolder"), @"torneTec\Python27\Lib\site-packages");
                    }
                    var pyExtensions = new PythonExtensionsFunctions();
                    pyExtensions.CleanUpPythonSearchPath(commonFilesSitepackageRoot);

                }
                catch (ControlDeskNGFunctionsException ex)
                {
                    Logger.Instance.LogErrorMessage("Caught exception executing CleanUpPythonSearchPath: \"{0}\".", ex.Message);
                    Logger.Instance.GetFullStackTrace(ex);
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            // Takes no parameters; any exception becomes false with its message.
            if (args.StartsWith("ConfigurePythonExtensions", System.StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    PythonExtensionsFunctions.ConfigurePythonExtensions();
                }
                catch (System.Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Runs a cascaded bootstrapper with the raw args and maps its return code. 0 is success
        /// with an empty result. Any other code, -1 included, is a failure with the code in result.
        /// Example: code 5 yields "Failed to run BootStrapper based installation! Return value is:
        /// 5".
        /// </summary>
        static private bool RunBootstrapperSetup(string args, out string result)
        {
            result = string.Empty;
            if (args.Length < 1)
            {
                result = "No arguments given. Action will not be executed.";
                return false;
            }
            try
            {
                BootStrapperCascaded bsCascaded = new BootStrapperCascaded();
                int bsReturnCode = bsCascaded.ExecuteBootstrapperSetup(args);
                if (0 == bsReturnCode)
                {
                    result = string.Empty;
                    Logger.Instance.LogInfoMessage("BootStrapper instance has sucessfully finished. Result is: {0}", bsReturnCode.ToString());
                    return true;
                }
                // -1 is handled separately but gives the same message and return value as any
                // other non-zero code.
                if (-1 == bsReturnCode)
                {
                    result = "Failed to run BootStrapper based installation! Return value is: " + bsReturnCode.ToString();
                    Logger.Instance.LogErrorMessage(result);
                    return false;
                }

                result = "Failed to run BootStrapper based installation! Return value is: " + bsReturnCode.ToString();
                Logger.Instance.LogErrorMessage(result);
                return false;
            }
            catch (System.Exception ex)
            {
                result = ex.Message;
                Logger.Instance.LogErrorMessage(result);
                return false;
            }
        }
        /// <summary>
        /// Prepares an update from the bootstrapper MSI found in MsiSearchPath, optionally into
        /// targetdir. Null or empty args is allowed and leaves targetDir empty. A helper return of
        /// 0 sets result to BOOTSTRAPPER_FINISH_EXCECUTE while the action still returns true, so
        /// that marker reaches ExecuteFunction's caller through result.
        /// </summary>
        static private bool PrepareUpdateBsMsi(string args, out string result)
        {
            result = string.Empty;
            string bsMsiPath = string.Empty;
            string targetDir = string.Empty;
            int intRebootUpdate = 0;
            if (string.IsNullOrEmpty(args))
            {
                args = string.Empty;
            }
            else
            {
                CmdArgParser argParser = new CmdArgParser(args.Split(';'));
                if ((null != argParser["targetdir"]) && (null != argParser["targetdir"][0]))
                {
                    targetDir = argParser["targetdir"][0].ToString();
                }
                else
                {
                    targetDir = string.Empty;
                }
            }
            string searchPath = Globals.Properties.GetProperty("MsiSearchPath");

            // Only the top directory is searched. If the folder does not exist, Directory.GetFiles
            // throws; that is not caught here, and ExecuteFunction reports the failure.
            string[] aFiles = System.IO.Directory.GetFiles(searchPath, "*.msi", System.IO.SearchOption.TopDirectoryOnly);
            if (aFiles.Length < 1)
            {
                result = "No MSI file found in: <" + searchPath + ">. Action will not be executed.";
                return false;
            }

            // The first entry is used. Directory.GetFiles does not guarantee an order, so with
            // several MSI files the choice depends on the file system.
            bsMsiPath = aFiles[0].ToString();
            try
            {
                InternalMSIHelper msiHelper = new InternalMSIHelper();
                intRebootUpdate = msiHelper.PrepareUpdateBsMsi(bsMsiPath, targetDir);
            }
            catch (InternalMSIHelperException ex)
            {
                result = ex.Message;
                return false;
            }

            if ( intRebootUpdate == 0)
            {
                result = "BOOTSTRAPPER_FINISH_EXCECUTE";
                Logger.Instance.LogTraceMessage(result);
            }

            return true;
        }
        /// <summary>
        /// Ignores args and records the reboot request as property _BsActionRebootNeeded = "1" in
        /// the global properties.
        /// </summary>
        static private bool ForceReboot(string args, out string result)
        {
            result = string.Empty;
            Globals.Properties.AddProperty("_BsActionRebootNeeded", "1");

            return true;
        }
        /// <summary>
        /// Sets or clears the installed flag for one product in an existing installation set XML
        /// file. file has to exist, and uniquename and installed have to be non-empty. If the
        /// helper returns false, the file path is added to result.
        /// </summary>
        static private bool SetProductInstalledFlagISIxml(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser argParser = new CmdArgParser(args.Split(';'));

            if ( null == argParser["file"]  || null == argParser["file"][0])
            {
                result = "Invalid filename, file or directory does not exist!";
                return false;
            }
            string filePath = argParser["file"][0].ToString();

            if ( !File.Exists(filePath))
            {
                result = "File does not exist: " + filePath;
                return false;
            }

            if (null == argParser["uniquename"] || null == argParser["uniquename"][0])
            {
                result = "uniquename argument is missing!";
                return false;
            }
            string uniqueNameId = argParser["uniquename"][0].ToString();

            if (string.IsNullOrEmpty(uniqueNameId))
            {
                result = "uniquename argument is missing or empty!";
                return false;
            }

            if (null == argParser["installed"] || null == argParser["installed"][0])
            {
                result = "install argument is missing!";
                return false;
            }
            string installValue = argParser["installed"][0].ToString();

            if (string.IsNullOrEmpty(installValue))
            {
                result = "install argument is empty!";
                return false;
            }

            // Only "0" means not installed; any other value, such as "1" or "yes", means
            // installed.
            bool trueInstaledFalseUninstall = true;
            if ( installValue.Equals("0", System.StringComparison.OrdinalIgnoreCase))
            {
                trueInstaledFalseUninstall = false;
            }
            bool bRet =  new InstallationSetInstance().SetProductInstalledFlagISIxml(filePath, uniqueNameId, trueInstaledFalseUninstall);
            if ( !bRet )
            {
                result = "Failed updating install flag for: " + filePath + "!";
            }
            return bRet;
        }
        /// <summary>
        /// Deletes a directory under the initial configuration folder: args is combined with
        /// DSINITIALCONFIG after variable replacement, and the result is removed recursively. A
        /// directory that does not exist counts as success. Null or empty args fails with "Wrong
        /// parameter!".
        /// </summary>
        static private bool DeleteProductConfig(string args, out string result)
        {
            bool bRet = true ;
            result = string.Empty;

            if ((null != args)&&( !args.Equals(string.Empty)))
            {
                // Path.Combine returns its second argument unchanged when that argument is rooted,
                // so an absolute path in args is used as given.
                string absolutePath = Path.Combine(VariablePattern.ReplaceVariables(PropertyStore.GlobalProperties.GetProperty("DSINITIALCONFIG")), args);

                Logger.Instance.LogInfoMessage("Delete directory {0}", absolutePath);

                try
                {
                    if (System.IO.Directory.Exists(absolutePath))
                    {
                        // The true argument makes Directory.Delete remove all contained files and
                        // subdirectories as well.
                        System.IO.Directory.Delete(absolutePath, true);
                        Logger.Instance.LogInfoMessage("Delete directory {0} succeeded.", absolutePath);
                        bRet = true;
                    }
                    else
                    {
                        Logger.Instance.LogInfoMessage("Directory {0} does not exist.", absolutePath);
                    }
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    bRet = false;
                }
            }
            else
            {
                result = "Wrong parameter!";
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Removes the MATLAB connections for the product rooted at the argument string. Exceptions
        /// are only logged as warnings: result stays empty, and if the throw happens before the
        /// helper returns, bRetu keeps its initial true, so an exception here never fails the
        /// action.
        /// </summary>
        static private bool RemoveMatlabConnectionsForProduct(string destinationRoot, out string result)
        {
            bool bRetu = true;
            result = string.Empty;

            try
            {
                bRetu = new MatlabConfiguration().RemoveMatlabConnectionsForProduct(destinationRoot);
                Logger.Instance.LogTraceMessage("MatlabConfiguration.RemoveMatlabConnectionsForProduct ended.");
            }
            catch (Exception ex)
            {
                Logger.Instance.LogWarningMessage("Could not perform MatlabConfiguration.RemoveMatlabConnectionsForProduct. Reason: {0}", ex.Message);
                Logger.Instance.LogWarningMessage(ex.StackTrace);
            }
            return bRetu;
        }
        /// <summary>
        /// Unlike the removal action, an exception here fails the action with its message;
        /// otherwise the helper's bool is returned.
        /// </summary>
        static private bool AddAllCompatibleMatlabConnectionsForProduct(string destinationRoot, out string result)
        {
            bool bRetu = true;
            result = string.Empty;
            try
            {
                bRetu = new MatlabConfiguration().AddAllCompatibleMatlabConnectionsForProduct(destinationRoot);
                Logger.Instance.LogTraceMessage("MatlabConfiguration.AddAllCompatibleMatlabConnectionsForProduct ended.");
            }
            catch (Exception ex)
            {
                result = ex.Message;
                bRetu = false;
            }
            return bRetu;
        }
        /// <summary>
        /// Same pattern as AddAllCompatibleMatlabConnectionsForProduct: the helper's bool is
        /// returned, and an exception becomes false with its message.
        /// </summary>
        static private bool ConfigureNewestPreferredMatlabForProduct(string destinationRoot, out string result)
        {
            bool bRetu = true;
            result = string.Empty;
            try
            {
                bRetu = new MatlabConfiguration().ConfigureNewestPreferredMatlabForProduct(destinationRoot);
                Logger.Instance.LogTraceMessage("MatlabConfiguration.ConfigureNewestPreferredMatlabForProduct ended.");
            }
            catch (Exception ex)
            {
                result = ex.Message;
                bRetu = false;
            }
            return bRetu;
        }

        #endregion

        #endregion
    }
}
