/*
 * Turns a flat location list into tree nodes or into a filtered flat list. Each method keeps a
 * current parent and a list of earlier items that may still get children. When an item's ParentId
 * differs from the current parent, that parent is dropped and the next is looked up by id. The
 * input must therefore start with the root, followed by consecutive groups of children, each group
 * sharing one earlier parent, in the order those parents appeared. The root is never in the lookup
 * list, and First throws InvalidOperationException when no earlier item matches.
 */
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControlOperations;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Locations
{
    public class TreeBuilder
    {
        #region Static Methods

        /// <summary>
        /// A child goes under its parent when the parent is enabled, even if the child itself is
        /// not. Under a disabled parent, an enabled child becomes top-level and a disabled one is
        /// left out, though it still serves as a parent for lookup. Example: disabled root R has
        /// enabled child A and disabled child B, and B has enabled child B1; the result is
        /// top-level A and B1. An empty list gives an empty collection.
        /// </summary>
        public static ObservableCollectionRange<LocationTreeNode> BuildEnabledNodeTree(IEnumerable<LocationTreeDisplay> treeList, int? initialSelectionId = null)
        {
            using (var relations = treeList.GetEnumerator())
            {
                var nodes = new ObservableCollectionRange<LocationTreeNode>();
                LocationTreeNode transformSelection = null;
                if (!relations.MoveNext())
                {
                    return nodes;
                }
                // The root is always expanded, and is checked for selection here because the loop
                // reads only later items.
                LocationTreeNode currentParent = new LocationTreeNode(relations.Current, null) { IsExpanded = true }; //build expanded root node
                if (currentParent.Id == initialSelectionId)
                    currentParent.IsSelected = true;

                List<LocationTreeNode> parents = new List<LocationTreeNode>();

                if (currentParent.Location.Enabled)
                    nodes.Add(currentParent);
                while (relations.MoveNext())
                {
                    var relation = relations.Current;
                    if (currentParent.Location.Id != relation.ParentId)
                    {
                        parents.Remove(currentParent);
                        currentParent = parents.First(pn => pn.Location.Id == relation.ParentId);
                    }

                    LocationTreeNode node = new LocationTreeNode(relation, currentParent);
                    if (node.Location.Id == initialSelectionId)
                        transformSelection = node;

                    parents.Add(node);

                    if (currentParent.Location.Enabled)
                        currentParent.Children.Add(node);
                    else if (node.Location.Enabled)
                        nodes.Add(node);
                }

                // Selection is applied once the whole tree exists, so expanding the selected node
                // also opens each of its ancestors.
                if (transformSelection != null)
                {
                    transformSelection.IsExpanded = true;
                    transformSelection.IsSelected = true;
                }

                return nodes;
            }
        }

        /// <summary>
        /// Keeps every location. The result is empty for an empty list; otherwise it holds only the
        /// root, with all other nodes below it.
        /// </summary>
        public static List<LocationTreeNode> BuildTree(List<LocationTreeDisplay> treeList, int? initialSelectionId)
        {
            List<LocationTreeNode> nodes = new List<LocationTreeNode>();
            LocationTreeNode transformSelection = null;

            if (treeList.Count > 0)
            {
                LocationTreeNode root = new LocationTreeNode(treeList.First(), null);
                LocationTreeNode currentParent = root;
                List<LocationTreeNode> parents = new List<LocationTreeNode>();

                foreach (var relation in treeList.Skip(1))
                {
                    if (currentParent.Location.Id != relation.ParentId)
                    {
                        parents.Remove(currentParent);
                        currentParent = parents.First(pn => pn.Location.Id == relation.ParentId);
                    }
                    LocationTreeNode node = new LocationTreeNode(relation, currentParent);
                    if (node.Location.Id == initialSelectionId)
                        transformSelection = node;

                    parents.Add(node);
                    currentParent.Children.Add(node);
                }

                nodes.Add(root);
                if (transformSelection != null)
                {
                    transformSelection.IsExpanded = true;
                    transformSelection.IsSelected = true;
                }
            }
            return nodes;
        }

        /// <summary>
        /// Returns the input items themselves and sets Enabled on some of them. With an enabled
        /// root, only the root's direct children are read, stopping at the first other item. Each
        /// work or org location among them is returned and marked enabled.
        /// </summary>
        public static List<LocationTreeDisplay> BuildWorkLocationAltRootFlatView(IEnumerable<LocationTreeDisplay> treeList)
        {
            using (var relations = treeList.GetEnumerator())
            {
                List<LocationTreeDisplay> nodes = new List<LocationTreeDisplay>();

                if (!relations.MoveNext())
                    return nodes;

                LocationTreeDisplay currentParent = relations.Current;
                List<LocationTreeDisplay> parents = new List<LocationTreeDisplay>();

                if (currentParent.Enabled)
                {
                    while (relations.MoveNext())
                    {
                        var relation = relations.Current;
                        if (currentParent.Id != relation.ParentId)
                            break;

                        if (relation.LocationType == LocationTypes.WorkLocation || relation.LocationType == LocationTypes.OrgLocation)
                        {
                            relation.Enabled = true;
                            nodes.Add(relation);
                        }
                    }
                }
                else
                {
                    // With a disabled root, Enabled passes down from enabled parents. An enabled
                    // org location under a disabled parent enables that parent and returns the
                    // parent instead of itself, which also enables the parent's later children. An
                    // enabled work location under a disabled parent is returned itself.
                    while (relations.MoveNext())
                    {
                        var relation = relations.Current;
                        if (currentParent.Id != relation.ParentId)
                        {
                            parents.Remove(currentParent);
                            currentParent = parents.First(pn => pn.Id == relation.ParentId);
                        }
                        if (currentParent.Enabled)
                            relation.Enabled = true;
                        parents.Add(relation);
                        if (!currentParent.Enabled && relation.Enabled)
                        {
                            if (relation.LocationType == LocationTypes.OrgLocation)
                            {
                                currentParent.Enabled = true;
                                nodes.Add(currentParent);
                            }
                            else if (relation.LocationType == LocationTypes.WorkLocation)
                            {
                                nodes.Add(relation);
                            }
                        }
                    }
                }
                return nodes;
            }
        }
        #endregion
    }
}
