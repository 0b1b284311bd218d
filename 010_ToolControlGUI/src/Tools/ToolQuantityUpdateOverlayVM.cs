/*
 * An overlay for reloading or scrapping a tool's quantity: it shows the current quantity, proposes
 * a new total, and hands the chosen total to a callback when finished.
 */
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools
{
	public class ToolQuantityUpdateOverlayVM : AbstractStandardDeviceOverlayVM
	{
		public string ToolInfo { get; }
		public string ReloadOrScrap { get; }
		public bool Reloading { get; }
		public decimal CurrentQuantity { get; }
		public decimal InitialQuantityToModify { get; }
		private decimal mNewTotalQuantity;
        public decimal NewTotalQuantity
        {
            get => mNewTotalQuantity;
            set { mNewTotalQuantity = value; OnPropertyChanged(); }
        }

        /// <param name="reloading">If false, this is a scrapping overlay</param>
        public ToolQuantityUpdateOverlayVM(IDisplayManagerInfo info, ToolDisplay tool, System.Action<decimal> callback, bool reloading = true, decimal? initialQuantityToModify = null)
			: base(GUIStrings.ToolQuantityUpdate ?? "", info)
		{
			ToolInfo = tool.PrimaryGridData + " / " + tool.MasterTool.Description;
			ReloadOrScrap = reloading ? GUIStrings.ReloadQuantity : GUIStrings.ScrapQuantity;
			CurrentQuantity = tool.ToolInfo.Quantity;
			InitialQuantityToModify = initialQuantityToModify ?? 0;
            // For example, with a current quantity of 10 and 3 to modify, a reload proposes 13 and
            // a scrap proposes 7; with the default of 0, the proposal equals the current quantity.
            mNewTotalQuantity = reloading ? CurrentQuantity + InitialQuantityToModify : CurrentQuantity - InitialQuantityToModify;
			mCallback = callback;
			Reloading = reloading;
		}

		private System.Action<decimal> mCallback;

		/// <summary>
		/// Finish is enabled only when the total moves the right way: up for a reload and down for
		/// a scrap. With 0 to modify, it starts disabled.
		/// </summary>
		protected override bool FinishCommandCanExecute()
		{
			return Reloading ? NewTotalQuantity > CurrentQuantity : CurrentQuantity > NewTotalQuantity;
		}

		protected override void FinishCommandExecute()
		{
			// The callback receives the new total, not the difference, and runs before the base
			// finish.
			mCallback?.Invoke(mNewTotalQuantity);
			base.FinishCommandExecute();
		}
	}
}
