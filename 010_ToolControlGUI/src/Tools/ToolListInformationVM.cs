/*
 * Shows an information message in a standard device overlay above a sorted grid of issued tools,
 * and calls back once the user finishes. The constructor stores its inputs, takes the primary
 * header getter from a ToolDisplayCache, wires SelectCommand to finish, and then builds the view.
 * Each WcfToolDisplay becomes a ToolDisplay that uses its home location in the issued description.
 * Finishing, whether through SelectCommand or through the base overlay, runs the base logic first
 * and then the callback.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using Database;
using Database.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static System.Windows.Data.CollectionViewSource;

namespace ToolControlGUI.Tools
{
	public class ToolListInformationVM : AbstractStandardDeviceOverlayVM, IToolGridDevice, IFilteredDataGridColumns
    {
	    private readonly IDisplayManagerInfo mInfo;
	    private readonly List<WcfToolDisplay> mIssuedTools;
	    private readonly System.Action mCallback;
	    private ObservableCollectionRange<ToolDisplay> mTools;
        
	    private System.Func<string> mPrimaryHeaderGetter;

        public ICollectionView ToolsView { get; protected set; }
        public string PrimaryHeader => mPrimaryHeaderGetter();
        public bool EmphasizeLocationDisplay => false;
        public bool IsFilterVisible => false;

        /// <summary>
        /// timeoutSeconds is passed to the base as its inactivity timeout, and it defaults to 0.
        /// </summary>
        public ToolListInformationVM(IDisplayManagerInfo info, string information, List<WcfToolDisplay> issuedTools, System.Action callback,
            int timeoutSeconds = 0)
            : base(information, info, inactivityTimeoutSecs: timeoutSeconds)
		{
		    mInfo = info;
		    Information = information;
		    mIssuedTools = issuedTools;
		    mCallback = callback;

            using (DbConnection cn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                cn.Open();
                var toolCache = new ToolDisplayCache(cn, info.UserDefinedFieldCache);
                mPrimaryHeaderGetter = toolCache.PrimaryHeaderGetter;
            }

            SelectCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolListInformationVM_SelectCommand)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => OnFinished()
            };

            BuildToolView();
        }

        public string Information { get; }

        #region Construction
        /// <summary>
        /// The displays are created on the calling thread, and only the collection and its view are
        /// built on the UI thread.
        /// </summary>
        private void BuildToolView()
        {
            ToolDisplayCache cache;
            using (DbConnection cn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                cn.Open();
                cache = new ToolDisplayCache(cn, mInfo.UserDefinedFieldCache);
            }

            var tools = mIssuedTools.Select(it =>
            {
                var display = ToolDisplayFactory.CreateToolDisplay(it, cache);
                // This flag makes each issued tool's description use its home location.
                display.UseHomeLocationInIssuedDescription = true;
                return display;
            }).ToList();

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mTools = new ObservableCollectionRange<ToolDisplay>(tools);
                // GetDefaultView returns the default view shared by everything bound to mTools, so
                // these sort descriptions apply to every binding of that collection.
                ToolsView = GetDefaultView(mTools);
                // The order of the sort descriptions matters: rows sort by PrimaryGridData, and
                // ToolDescriptionString only breaks ties.
                ToolsView.SortDescriptions.Add(new SortDescription("PrimaryGridData", ListSortDirection.Ascending));
                ToolsView.SortDescriptions.Add(new SortDescription("ToolDescriptionString", ListSortDirection.Ascending));
            });
        }

        #endregion

        #region Command Management

        public System.Windows.Input.ICommand SelectCommand { get; }

	    #endregion

        /// <summary>
        /// The callback runs after the base finish logic, and it must be non-null because it is
        /// invoked without a check.
        /// </summary>
        protected override void OnFinished()
        {
            base.OnFinished();
            mCallback();
        }
	}
}
