/*
 * Exposes the actions to run before and after the MSI, each list kept ordered by its UInt32 key,
 * and runs the actions of one chosen point.
 */
using System;
using System.Collections.Generic;
using torneTec.SetupGen.MasterSetup.Core;


namespace torneTec.SetupGen.Bootstrapper.DataStores.Interfaces
{
    public interface IActionStore
    {
        SortedList<UInt32, torneTec.SetupGen.Bootstrapper.DataStores.Action> PreMsiActions { get; }
        SortedList<UInt32, torneTec.SetupGen.Bootstrapper.DataStores.Action> PostMsiActions { get; }
        bool Execute(ActionExecutePoint installPoint);

    }
}
