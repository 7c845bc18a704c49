/*
 * Defines the two points at which actions run, before or after the MSI, and an action whose
 * Execute reports success plus a result string.
 */
using System;

using torneTec.SetupGen.SetupGenDB.Interfaces;
using torneTec.SetupGen.MasterSetup.Core;

namespace torneTec.SetupGen.Bootstrapper.DataStores.Interfaces
{
    public enum ActionExecutePoint
    {
        PreMsi, PostMsi
    }

    public interface IAction : IBSAction
    {
        bool Execute(out String validActionResultString);
    }
}
