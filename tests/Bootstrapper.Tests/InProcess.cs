using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.ErrorStates;

namespace Bootstrapper.Tests
{
    /// <summary>
    /// The bootstrapper's stores in this process (its global properties exist once the first
    /// variable is resolved).
    /// </summary>
    public static class InProcess
    {
        public static PropertyStore Properties
        {
            get
            {
                Sandbox.Init();
                VariablePattern.ReplaceVariables("[_]");
                return PropertyStore.GlobalProperties;
            }
        }

        public static void Property(string name, string value)
        {
            Properties.AddProperty(name, value);
        }

        /// <summary>Runs an internal action; its result text, or null when it succeeded.</summary>
        public static string Action(string name, string args)
        {
            Sandbox.Init();
            ErrorState.InternalBSActionStoreErrorLevel_5 = 0;
            string result;
            InternalBsActionStore.ExecuteFunction(name, args, out result);
            return ErrorState.InternalBSActionStoreErrorLevel_5 == 0 ? null : result;
        }
    }
}
