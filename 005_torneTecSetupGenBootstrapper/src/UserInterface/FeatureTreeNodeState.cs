/*
 * Tree node states combine selection, whether the user can change the node, and whether all
 * children are selected; Unselected is zero, the rest count upward.
 */
namespace torneTec.SetupGen.Bootstrapper.UserInterface
{
    public enum FeatureTreeNodeState : int
    {
        Unselected = 0,
        UnselectedForbiddenOrNotAlterable,
        SelectedAllChildrenSelected,
        SelectedNotAllChildrenSelected,
        SelectedForcedOrNotAlterableAllChildrenSelected,
        SelectedForcedOrNotAlterableNotAllChildrenSelected
    }
}
