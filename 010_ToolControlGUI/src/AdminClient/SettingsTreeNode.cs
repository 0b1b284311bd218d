using System;
using System.Collections.Generic;
using Common;

namespace ToolControlGUI.AdminClient
{
    /// <summary>This class holds one node in the tree structure for the Edit System window.
    /// In addition to the desired items in the folder structure of that window, instances of this
    /// class that don't represent EditorVM objects are ununsed at the time of this writing and
    /// should be used as appropriate if adding functionality in the future. Also the structure of
    /// the tree may not be as expected if/when such functionality is added.
    /// </summary>
    public class SettingsTreeNode : NotifyPropertyChangedBase, ToolControlSystem.Interfaces.IScreenObject
    {
        #region Data Members
        /// <summary>Object used to lazily construct the main editor along with this node.
        /// </summary>
        private Func<AbstractMainEditorVM> mConstructor;
        /// <summary>
        /// Created on first read of DetailsControlVM and disposed when the node is deselected.
        /// Selecting the node again builds a new editor.
        /// </summary>
        private AbstractMainEditorVM mDetailsControlVM;
        private bool mIsSelected = false;
        private bool mIsExpanded = false;
        #endregion

        /// <summary>Constructor for node that doesn't show an EditorVM when selected.
        /// </summary>
        public SettingsTreeNode(string name, SettingsTreeNode parent)
            : this(name, false, null, parent)
        { }
        /// <summary>Constructor for node that shows an EditorVM when selected.
        /// </summary>
        public SettingsTreeNode(string name, Func<AbstractMainEditorVM> detailsVM,
                                SettingsTreeNode parent)
            : this(name, true, detailsVM, parent)
        { }

        /// <summary>
        /// Selectable is fixed here. Only nodes built with an editor factory ever return an editor.
        /// </summary>
        private SettingsTreeNode(string name, bool selectable, Func<AbstractMainEditorVM> detailsVM,
                                 SettingsTreeNode parent)
        {
            this.DisplayName = name;
            this.Selectable = selectable;
            mConstructor = detailsVM;
            Children = new List<SettingsTreeNode>();
            Parent = parent;
        }

        public AbstractMainEditorVM DetailsControlVM
        {
            get
            {
                // Non-selectable nodes may have no constructor at all, so this check has to run
                // before the factory is called.
                if (!Selectable)
                    return null;
                if (mDetailsControlVM == null)
                    mDetailsControlVM = mConstructor();
                return mDetailsControlVM;
            }
        }

        public string DisplayName { get; }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                if (mIsSelected != value)
                {
                    // Only deselection releases the editor. Selecting a node leaves creation to
                    // the next read of DetailsControlVM.
                    if (value == false && mDetailsControlVM != null)
                    {
                        // Release the editor control when deselecting the node.
                        mDetailsControlVM.Dispose();
                        // Clearing the field makes the next read build a fresh editor instead of
                        // returning the disposed one.
                        mDetailsControlVM = null;
                    }
                    mIsSelected = value;
                    // This is raised after disposal, so bindings that react to the change never
                    // see the disposed editor.
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        public bool IsExpanded
        {
            get { return mIsExpanded; }
            set
            {
                if (mIsExpanded != value)
                {
                    mIsExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
                // This runs even when the value did not change, so expanding a node always opens
                // its whole ancestor chain. Collapsing a node leaves its parents as they are.
                if (mIsExpanded && Parent != null)
                {
                    Parent.IsExpanded = true;
                }
            }
        }
        public List<SettingsTreeNode> Children { get; set; }
        public SettingsTreeNode Parent { get; }

        // IScreenObject-required
        public int Id { get { return -2; } }
        /// <summary>
        /// Settings nodes are never treated as deactivated.
        /// </summary>
        public bool Deactivated { get { return false; } }
        public bool Selectable { get; }
    }
}
