using System;
using Microsoft.Win32;

namespace torneTec.SetupGen.Helpers.Repair
{
    /// <summary>
    /// Repair optimisation settings of the setups on a medium, kept in the registry under
    /// HKLM\SOFTWARE\torneTec\MasterSetup\RepairOptimization: one value per setup, named after
    /// its MSI location on the medium (with "#_Set&lt;id&gt;" for instance id &gt; 0), holding an
    /// ActionLevel as number (DWORD) or as name.
    /// </summary>
    public static class RepairOptimization
    {
        private const string RepairOptimizationKeyPath = @"SOFTWARE\torneTec\MasterSetup\RepairOptimization";

        /// <summary>
        /// Reads the repair optimisation level of one setup.
        /// </summary>
        /// <param name="valueName">The value name of the setup.</param>
        /// <returns>The level; Untouched if none or no known level is set.</returns>
        public static ActionLevel GetRegValue(string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RepairOptimizationKeyPath))
            {
                object value = key == null ? null : key.GetValue(valueName);
                ActionLevel level;
                if (value is int && Enum.IsDefined(typeof(ActionLevel), (int)value))
                {
                    return (ActionLevel)(int)value;
                }

                if (value is string && Enum.TryParse((string)value, true, out level) && Enum.IsDefined(typeof(ActionLevel), level))
                {
                    return level;
                }

                return ActionLevel.Untouched;
            }
        }
    }
}
