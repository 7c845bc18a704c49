/*
 * Holds one parsed progress update. The constructor's defaults (value 0, percent "0", a
 * resource-based setup name and "Initializing...") are what callers get when a message cannot be
 * fully parsed.
 */
using torneTec.SetupGen.MasterSetup.Helper.ProgressHelper;

namespace torneTec.SetupGen.MasterSetup.Helper.ProgressHelper
{
    public class ProgressState
    {
        public int StatusProgressValue
        {
            get;
            set;
        }

        public string StatusSetupNameText
        {
            get;
            set;
        }

        public string StatusActionText
        {
            get;
            set;
        }

        public string StatusPercentText
        {
            get;
            set;
        }

        public ProgressState()
        {
            StatusProgressValue = 0;
            // The default setup name comes from the assembly resources rather than a literal.
            StatusSetupNameText = torneTec.SetupGen.MasterSetup.Helper.Properties.Resources.torneTec_Setup_2;
            StatusActionText = "Initializing...";
            StatusPercentText = "0";
        }
    }
}
