/*
 * TreeView and TreeViewItem subclasses that substitute their own automation peers, so UI
 * Automation name queries on data items go through a guarded GetNameCore. Each level returns
 * TreeViewItemSafe as its container, and both item peer factories create
 * TreeViewDataItemAutomationPeerSafe, so nested items get the same guard.
 */
using System;
using System.Windows;
using Common;
using System.Windows.Controls;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.WpfResources
{
    public class TreeViewSafe : TreeView
    {
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new TreeViewAutomationPeerSafe(this);
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItemSafe();
        }
    }

    public class TreeViewItemSafe : TreeViewItem
    {
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new TreeViewItemAutomationPeerSafe(this);
        }

        /// <summary>
        /// Returning the safe item type here keeps grandchildren and deeper items on the guarded
        /// peers. A plain TreeViewItem would bring back the base peers below this level.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItemSafe();
        }
    }

    public class TreeViewAutomationPeerSafe : System.Windows.Automation.Peers.TreeViewAutomationPeer
    {
        public TreeViewAutomationPeerSafe(TreeView owner) : base(owner) { }

        protected override System.Windows.Automation.Peers.ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            return new TreeViewDataItemAutomationPeerSafe(item, this, null);
        }
    }

    public class TreeViewItemAutomationPeerSafe : System.Windows.Automation.Peers.TreeViewItemAutomationPeer
    {
        public TreeViewItemAutomationPeerSafe(TreeViewItemSafe owner) : base(owner) { }

        protected override System.Windows.Automation.Peers.ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // EventsSource is passed as the parent data peer. The as cast gives null when it is
            // not a safe data peer.
            return new TreeViewDataItemAutomationPeerSafe(item, this, EventsSource as TreeViewDataItemAutomationPeerSafe);
        }
    }

    public class TreeViewDataItemAutomationPeerSafe : System.Windows.Automation.Peers.TreeViewDataItemAutomationPeer
    {
        public TreeViewDataItemAutomationPeerSafe(object item, System.Windows.Automation.Peers.ItemsControlAutomationPeer itemsControlAutomationPeer, TreeViewDataItemAutomationPeerSafe parentDataItemAutomationPeer) : 
            base(item, itemsControlAutomationPeer, parentDataItemAutomationPeer)
        {
        }

		//BUG: https://github.com/dotnet/wpf/issues/4068
		//Added try/catch to this function to avoid this exception
		protected override string GetNameCore()
        {
            string result = string.Empty;

            try
            {
                // When there is no owning items-control peer, the item's ToString is used as the
                // name, or an empty string if the item is null.
                if (ItemsControlAutomationPeer == null)
                {
                    return Item?.ToString() ?? string.Empty;
                }

                result = base.GetNameCore();
            }
            catch (Exception ex)
            {
                // After a logged exception, the reported name is an empty string.
                Log.Write(ex);
            }

            return result;
        }
    }
}
