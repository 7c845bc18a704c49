/*
 * Describes one selectable feature by its package, that package's Guid, an initial selection flag
 * and a 64-bit size.
 */
using System;

using torneTec.SetupGen.PackageDB;

namespace torneTec.SetupGen.Bootstrapper.DataStores.Interfaces
{
    public interface IFeature
    {
        Package Package { get; }
        Guid PackageGuid { get; }
        Boolean InitialSelectedOrTwinSelectedState { get; }
        Int64 Size { get; }
    }
}
