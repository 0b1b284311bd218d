/*
 * Wraps a LocationTreeDisplay as a bindable tree node with a parent link, an observable child
 * collection and change notifications for selection, expansion, location and parent. Expanding a
 * node also expands every ancestor through the Parent chain. Nodes compare and hash by their
 * location's Id.
 */
using System;
using System.Collections.Generic;
using Common;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Locations
{
    public class LocationTreeNode : NotifyPropertyChangedBase, IScreenObject, I_IdObject, IHotLinkListProvider
    {
        #region Private Data

        private LocationTreeDisplay mLocation;
        private LocationTreeNode mParent;
        private bool mIsSelected;
        private bool mIsExpanded;

        #endregion

        /// <summary>
        /// parentNode is null for a root. The parent is stored before IsExpanded is set, so a
        /// location that starts expanded also opens its ancestors through the IsExpanded setter.
        /// </summary>
        public LocationTreeNode(LocationTreeDisplay location, LocationTreeNode parentNode)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }
            mLocation = location;
            mParent = parentNode;
            Children = new ObservableCollectionRange<LocationTreeNode>();
            IsExpanded = location.InitiallyExpanded();
        }

        #region IScreenObject Members

        public string DisplayName
        {
            get { return Location.DisplayName; }
        }

        public int Id
        {
            get { return Location.Id; }
        }

        public bool Deactivated
        {
            get { return Location.Deactivated; }
        }

        #endregion

        #region Properties

        public LocationTreeDisplay Location
        {
            get { return mLocation; }
            set
            {
                if (mLocation != value)
                {
                    mLocation = value;
                    OnPropertyChanged("Location");
                }
            }
        }

        public LocationTreeNode Parent
        {
            get
            {
                return mParent;
            }
            set
            {
                if (mParent != value)
                {
                    mParent = value;
                    OnPropertyChanged("Parent");
                }
            }
        }

        /// <summary>
        /// TreeBuilder fills this as it reads the flat location list; a node with no children keeps
        /// it empty.
        /// </summary>
        public ObservableCollectionRange<LocationTreeNode> Children { get; set; }

        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                if (mIsSelected != value)
                {
                    mIsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Setting true also sets each ancestor to true up the Parent chain, so the node is
        /// reachable in a collapsed tree; this happens even when the value did not change. Setting
        /// false affects only this node.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return mIsExpanded;
            }
            set
            {
                if (mIsExpanded != value)
                {
                    mIsExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
                if (mIsExpanded && Parent != null)
                {
                    Parent.IsExpanded = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Equality and the hash use only Location.Id, so selection and expansion state play no
        /// part. A non-node, or a node whose Location is null, is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as LocationTreeNode;
            return other != null && other.Location != null && other.Location.Id == Location.Id;
        }

        public override int GetHashCode()
        {
            return Location.Id;
        }

        /// <summary>
        /// Offers one jump link to this location when it is the only selection; with several
        /// selected the list is empty.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            List<HotLinkOption> options = new List<HotLinkOption>();
            if (isSingleSelection)
            {
                options.Add(new LocationHotLinkOption(HotLinkMenuGroupTypes.JumpLink, Id, Id));
            }
            return options;
        }
    }
}
