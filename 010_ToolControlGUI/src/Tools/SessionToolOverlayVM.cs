/*
 * Shows a tool in an overlay built on AbstractToolOverlayVM, either stepping through a collection
 * view or showing one given tool. Both public constructors chain to the private one, which sets
 * the base navigation flag and creates the ToolChangeVM before the public constructor selects the
 * first tool.
 */
using System.ComponentModel;
using ToolControlGUI.Tools.DisplayClasses;
using GuiShared;
using ToolControlSystem.Wcf;
using GuiShared.ViewModels;

namespace ToolControlGUI.Tools
{
	public class SessionToolOverlayVM : AbstractToolOverlayVM
	{
		public SessionToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, ICollectionView toolView, bool statusEditOnly = false,
			bool initiallySelectStatusTab = true)
			: this(info, sessionEmployee, statusEditOnly, initiallySelectStatusTab, true)
		{
			mToolCollectionView = toolView;
			ChangeSelectedTool(mToolCollectionView.CurrentItem);
		}

		public SessionToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, ToolDisplay tool, bool statusEditOnly = false,
			bool initiallySelectStatusTab = true)
			: this(info, sessionEmployee, statusEditOnly, initiallySelectStatusTab, false)
		{
			ChangeSelectedTool(tool);
		}

		private SessionToolOverlayVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, bool statusEditOnly, bool initiallySelectStatusTab,
			bool supportsNavigation)
			: base(info, supportsNavigation, false, statusEditOnly, false)
		{
			ToolChangeVM = new ToolChangeVM(info, sessionEmployee, statusEditOnly, false, initiallySelectStatusTab);
		}

		protected override void ChangeSelectedTool(object collectionCurrentSelection)
		{
			ToolDisplay tool = collectionCurrentSelection as ToolDisplay;
			// A null selection, or one that is not a ToolDisplay, closes the overlay instead of
			// leaving it without a tool; an empty collection view's CurrentItem is such a null.
			if (tool != null)
			{
				SelectedToolChanged(tool);
			}
			else
			{
				OnFinished();
			}
		}
	}
}
