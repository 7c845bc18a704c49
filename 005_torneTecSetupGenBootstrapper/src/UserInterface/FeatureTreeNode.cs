/*
 * Holds one node of the feature tree: its feature, display texts, size, position and links, and
 * its selection flag. Parent and child links are kept in sync through setParent, addToChildren and
 * removeFromChildren. Each change to Selected walks up the ancestors so that each one recomputes
 * whether all of its direct children are selected. State combines selectability, the clickable
 * flag, Selected and AllChildrenSelected into one enum value, and StateImageIndex exposes that
 * value as an int.
 */
using System.Collections.Generic;
using DataBase = torneTec.SetupGen.Bootstrapper.DataStores;
using Logger = Tornetec.SetupGen.Logging.Logger;

namespace torneTec.SetupGen.Bootstrapper.UserInterface
{
    /// <summary>
    /// This class holds all the information that is required for each feature tree node.
    /// </summary>
    public class FeatureTreeNode
    {
        #region Members
        private DataBase.Feature m_Feature;
        private string m_Name;
        private long m_InstallSize;
        private string m_Description;
        private string m_Note;

        private int m_Index;
        private int m_ParentIndex;
        private FeatureTreeNode m_Parent;
        private bool m_DirectlyClickable;
        private bool m_AutomaticDeselect;
        private bool m_Selected;
        private IList<FeatureTreeNode> m_Children = new List<FeatureTreeNode>();
        /// <summary>
        /// Starts true, so a node without children always reports all children selected. It becomes
        /// false as soon as a child is constructed, because the constructor sets Selected to false.
        /// </summary>
        private bool m_AllChildrenSelected = true;
        #endregion

        #region Readonly and writeable data
        public DataBase.Feature Feature
        {
            get { return m_Feature; }
        }

        public FeatureTreeNodeState State
        {
            get
            {
                // The checks run in a fixed order. A node whose feature has no license is
                // forbidden whatever its flags are. A selected node that is not directly clickable
                // gets one of the forced states.
                FeatureTreeNodeState state = FeatureTreeNodeState.Unselected;

                if (!isSelectable)
                {
                    state = FeatureTreeNodeState.UnselectedForbiddenOrNotAlterable;
                }
                else if (Selected)
                {
                    if (!DirectlyClickable)
                    {
                        if (AllChildrenSelected)
                        {
                            state = FeatureTreeNodeState.SelectedForcedOrNotAlterableAllChildrenSelected;
                        }
                        else
                        {
                            state = FeatureTreeNodeState.SelectedForcedOrNotAlterableNotAllChildrenSelected;
                        }
                    }
                    else if (AllChildrenSelected)
                    {
                        state = FeatureTreeNodeState.SelectedAllChildrenSelected;
                    }
                    else
                    {
                        state = FeatureTreeNodeState.SelectedNotAllChildrenSelected;
                    }
                }
                else if (!DirectlyClickable)
                {
                    state = FeatureTreeNodeState.UnselectedForbiddenOrNotAlterable;
                }
                else
                {
                    state = FeatureTreeNodeState.Unselected;
                }

                return state;
            }

        }

        public int StateImageIndex
        {
            // The int is the numeric value of the FeatureTreeNodeState member, so reordering that
            // enum changes every image index.
            get { return (int)State; }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public long InstallSize
        {
            get { return m_InstallSize; }
            set { m_InstallSize = value; }
        }

        public string Description
        {
            get { return m_Description; }
        }

        public string Note
        {
            get { return m_Note; }
        }

        public int Index
        {
            get { return m_Index; }
        }

        public int ParentIndex
        {
            get { return m_ParentIndex; }
        }

        public FeatureTreeNode getParent()
        {
            return m_Parent;
        }
        /// <summary>
        /// setParent and addToChildren call each other. m_Parent is assigned before addToChildren
        /// runs, so the nested setParent(this) sees the same parent and stops. On removal, m_Parent
        /// is nulled first, so the nested setParent(null) also ends at once.
        /// </summary>
        public void setParent(FeatureTreeNode node)
        {
            if (node != m_Parent)
            {
                if (m_Parent != null)
                {
                    FeatureTreeNode oldParent = m_Parent;
                    m_Parent = null;
                    oldParent.removeFromChildren(this);
                }

                m_Parent = node;

                if (m_Parent != null)
                {
                    m_Parent.addToChildren(this);
                }
            }
        }

        public bool DirectlyClickable
        {
            get { return m_DirectlyClickable; }
        }

        public bool AutomaticDeselect
        {
            get { return m_AutomaticDeselect; }
        }

        public bool isSelectable
        {
            // Computed on every read from the feature's license, so it follows later changes to
            // LicenseOk without any update of the node.
            get { return Feature.LicenseOk; }
        }

        public bool hasInChildren(FeatureTreeNode node)
        {
            return m_Children.Contains(node);
        }

        public void addToChildren(FeatureTreeNode node)
        {
            if (!hasInChildren(node))
            {
                m_Children.Add(node);
                node.setParent(this);
            }
        }
        public void removeFromChildren(FeatureTreeNode node)
        {
            if (hasInChildren(node))
            {
                m_Children.Remove(node);
                node.setParent(null);
            }
        }

        public IEnumerator<FeatureTreeNode> enumOfChildren()
        {
            return m_Children.GetEnumerator();
        }

        public IList<FeatureTreeNode> Children
        {
            // Returns the live list. Adding or removing through it skips the parent-link
            // synchronisation that addToChildren and removeFromChildren do.
            get { return m_Children; }
        }

        public bool AllChildrenSelected
        {
            get { return m_AllChildrenSelected; }
        }

        public bool Selected
        {
            get { return m_Selected; }
            set
            {
                // Only selecting is refused for an unlicensed feature: the value stays unchanged
                // and only a warning is logged. Deselecting is always accepted and always
                // propagated.
                if (value && !isSelectable)
                {
                    Logger.Instance.LogWarningMessage("Feature {0} is not selectable!", this.Name);
                }
                else
                {
                    m_Selected = value;

                    propagateSelectedToParent(m_Selected);
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Calling setParent here already puts the node into the parent's child list. Setting
        /// Selected to false then marks the parent and every higher ancestor as not having all
        /// children selected.
        /// </summary>
        public FeatureTreeNode(DataBase.Feature feature, string name, string description, string note,
                               int index, int parentIndex, FeatureTreeNode parent,
                               bool directlyClickable, bool automaticDeselect)
        {
            m_Feature = feature;
            m_Name = name;
            m_Description = description;
            m_Note = note;
            m_Index = index;
            m_ParentIndex = parentIndex;

            setParent(parent);

            m_DirectlyClickable = directlyClickable;
            m_AutomaticDeselect = automaticDeselect;

            Selected = false;
        }
        #endregion

        #region Propagation

        private void propagateSelectedToParent(bool selected)
        {
            FeatureTreeNode actNode = getParent();
            bool updatedAllChildrensSelected = AllChildrenSelected;

            while (actNode != null)
            {
                // Each ancestor gets true only if the change was a selection and the level below
                // reported all children selected. Example: deselecting a leaf sets false on the
                // parent and on every ancestor. Selecting it makes the parent rescan its direct
                // children, and the grandparent rescans only if the parent came out true.
                updatedAllChildrensSelected = actNode.updateAllChildrenSelected(selected && updatedAllChildrensSelected);
                actNode = actNode.getParent();
            }
        }

        private bool updateAllChildrenSelected(bool childSelected)
        {
            if (childSelected == false)
            {
                m_AllChildrenSelected = false;
            }
            else
            {
                // find first not selected child
                bool isAllChildrensSelected = true;
                // The loop condition is tested before MoveNext, and the flag is taken from the
                // current child after each step. The scan therefore stops at the first unselected
                // child and yields true for an empty list. Only Selected is read, not the
                // children's own AllChildrenSelected.
                for (IEnumerator<FeatureTreeNode> childrenEnum = enumOfChildren();
                    (isAllChildrensSelected && childrenEnum.MoveNext());
                    isAllChildrensSelected = childrenEnum.Current.Selected)
                {
                    // Empty Loop
                }

                m_AllChildrenSelected = isAllChildrensSelected;
            }

            return AllChildrenSelected;
        }
        #endregion

    }
}
