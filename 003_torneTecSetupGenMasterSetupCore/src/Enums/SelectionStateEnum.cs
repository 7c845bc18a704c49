/*
 * Enumerates the four combinations of a product being installed and selected.
 */
namespace torneTec.SetupGen.MasterSetup.Core.Enums
{
    public enum SelectionStateEnum
    {
        NotInstalledAndNotSelected,
        NotInstalledAndSelected,
        InstalledAndSelected,
        InstalledAndNotSelected
    }
}
