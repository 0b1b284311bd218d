using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Windows.Input;
using GuiShared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using System.Windows.Media;
using System.Windows;

namespace ToolControlGUI.Shared.Devices
{
    /// <summary>
    /// View model for the overlay where the operator confirms one or more drawer foam layouts; the
    /// operator's decision reaches the caller only through the callback passed in.
    /// </summary>
    public class FoamFileConfirmVM : AbstractStandardDeviceOverlayVM
    {
        #region Fields

        private readonly Action<bool> mCallback;
        private readonly List<(int, ImageSource, FoamFileInfo)> mFoamFileInfoList;
        private int mCurrentItemIndex;
        private readonly bool mNavigationCommandSupported;
        private readonly WcfLocation mDeviceLocation;

        private ImageSource mImage;
        private bool mShowHeaderInfoTable;
        private DataView mHeaderInfoTable;

        #endregion

        #region Constructor

        public FoamFileConfirmVM(WcfLocation deviceLocation, List<(int, ImageSource, FoamFileInfo)> foamFileInfoList, IDisplayManagerInfo info, Action<bool> callback)
            : base(userInstructions: "", info)
        {
            mDeviceLocation = deviceLocation;
            // The list is sorted by drawer number, so paging runs in drawer order whatever order
            // the caller used. This line dereferences the list before the null check on the next
            // line, so a null list throws here.
            mFoamFileInfoList = foamFileInfoList.OrderBy((ffi) => ffi.Item1).ToList();
            // Paging is enabled only with two or more layouts; with one layout the forward and
            // back commands stay disabled.
            mNavigationCommandSupported = foamFileInfoList?.Count > 1;
            // mCurrentItemIndex is still 0 here, so the first layout after sorting is shown. An
            // empty list fails the range check in RefreshDisplay and throws from the constructor.
            RefreshDisplay(mCurrentItemIndex);

            mCallback = callback;
            // NavigateCommand is assigned after the first RefreshDisplay call, so nothing it
            // touches may be needed before this point.
            NavigateCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ConfirmFoamFileVM_NavigateCommand, handlerTypeOverride: HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => NavigationCommandCanExecute(),
                ExecuteDelegate = (x) => NavigateCommandExecute((bool)x),
            };
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Displays the FoamFileInfo at the desired index and updates the display accordingly (Header info, User instructions, Image, etc).
        /// </summary>
        /// <param name="displayIndex">The mFoamFileInfoList index refresh display with. Since this can be provided externally, this method checks index ranging.</param>
        private void RefreshDisplay(int displayIndex)
        {
            // Valid range is 0 to Count - 1; e.g. with 3 layouts only 0, 1 and 2 are accepted.
            if (displayIndex < 0 || displayIndex >= mFoamFileInfoList.Count)
            { throw new ToolControlException(new ConditionInfo(ConditionCodes.ScaleError, ConditionLocations.ConfirmFoamFileVM_RefreshDisplay, $"index {displayIndex} out of range")); }

            var foamFileToDisplay = mFoamFileInfoList[displayIndex];
            Image = foamFileToDisplay.Item2;

            DataTable dataTable = GetHeaderInfoTable(foamFileToDisplay.Item3);
            HeaderInfoTable = dataTable.DefaultView;

            // An empty table comes back without columns or rows, which hides the header grid
            // instead of showing an empty one.
            if (dataTable.Rows.Count > 0)
            { ShowHeaderInfoTable = true; }
            else
            { ShowHeaderInfoTable = false; }

            // With several layouts the position is shown 1-based, e.g. index 1 of 3 reads "(2/3)".
            // The customer id and its leading space are added only when the id is non-empty.
            if (mNavigationCommandSupported)
            { UserInstructions = $"{GUIStrings.ConfirmAllItems}\r\n{GUIStrings.Current}: ({displayIndex + 1}/{mFoamFileInfoList.Count}) {GUIStrings.Drawer} {foamFileToDisplay.Item1}\r\n{mDeviceLocation.Name}{(string.IsNullOrEmpty(mDeviceLocation.CustomerId) ? "" : " " +mDeviceLocation.CustomerId)}"; }
            else
            { UserInstructions = $"{GUIStrings.Confirm} {GUIStrings.FoamFile} {GUIStrings.Drawer} {foamFileToDisplay.Item1}\r\n{mDeviceLocation.Name}{(string.IsNullOrEmpty(mDeviceLocation.CustomerId) ? "" : " " + mDeviceLocation.CustomerId)}"; }
        }

        /// <summary>
        /// Creates a DataTable from the given FoamFileInfo.
        /// This table only contains non-empty header information stored in the FoamFileInfo class. <br/>
        /// The table columns are the header type, and the rows represent a reading taken from the foam file being confirmed.
        /// </summary>
        private DataTable GetHeaderInfoTable(FoamFileInfo headerInfo)
        {
            //Find the properties in FoamFileInfo that hold non-empty strings
            List<PropertyInfo> nonEmptyItems = typeof(FoamFileInfo).GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.PropertyType == typeof(string) && !string.IsNullOrEmpty((string)p.GetValue(headerInfo))).ToList();

            // Only public instance string properties with a non-empty value count, so a layout
            // with no header text gives an empty table.
            if (nonEmptyItems.Count > 0)
            {
                //Construct a datatable that only contains headers for non-empty info.
                //  Columns will represent the header type, and rows will represent the correlating reading in the foam file.
                DataTable tmpTable = new DataTable();

                foreach (PropertyInfo p in nonEmptyItems)
                { tmpTable.Columns.Add(p.Name, typeof(string)); }

                // The table always has exactly one row. Values fill the columns by position, in
                // the same property order used to create them.
                DataRow tmpRow = tmpTable.NewRow();
                int idx = 0;
                foreach (PropertyInfo p in nonEmptyItems)
                { tmpRow[idx++] = p.GetValue(headerInfo); }

                tmpTable.Rows.Add(tmpRow);
                return tmpTable;
            }
            return new DataTable();
        }

        #endregion

        #region Properties

        public ICommand NavigateCommand { get; }

        /// <summary>
        /// The Foam File Image we are confirming
        /// </summary>
        public ImageSource Image
        {
            get { return mImage; }
            set
            {
                mImage = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        public bool ShowHeaderInfoTable
        {
            get { return mShowHeaderInfoTable; }
            set
            {
                mShowHeaderInfoTable = value;
                OnPropertyChanged(nameof(ShowHeaderInfoTable));
            }
        }

        public DataView HeaderInfoTable
        {
            get { return mHeaderInfoTable; }

            set
            {
                mHeaderInfoTable = value;
                OnPropertyChanged(nameof(HeaderInfoTable));
            }
        }

        #endregion

        #region Parent Overrides

        protected override bool FinishCommandCanExecute()
        { return true; }

        protected override void FinishCommandExecute()
        {
            base.FinishCommandExecute();
            // The base handling runs before the caller is told true; when no callback was given,
            // nothing is reported.
            mCallback?.Invoke(true);
        }

        protected override void CancelCommandExecute()
        {
            base.CancelCommandExecute();
            // Cancelling reports false after the base handling, so the caller can tell accepting
            // from cancelling.
            mCallback?.Invoke(false);
        }

        #endregion

        #region ICommand Methods

        private bool NavigationCommandCanExecute()
        { return mNavigationCommandSupported; }

        /// <summary>
        /// Updates the foam file displayed to the next or previous foam file in the list provided.
        /// Wraps through all foam files in the list, looping to the beginning or end as needed.
        /// </summary>
        /// <param name="moveForward">Whether we are displaying the next foam file or the previous</param>
        private void NavigateCommandExecute(bool moveForward)
        {
            //Move to next or previous display position as desired.
            if (moveForward)
            { mCurrentItemIndex++; }
            else
            { mCurrentItemIndex--; }

            //Wrap around if needed.
            if (mCurrentItemIndex < 0)
            { mCurrentItemIndex = mFoamFileInfoList.Count - 1; }
            // Wrapping keeps the index in range, e.g. with 3 layouts, forward from 2 goes to 0 and
            // back from 0 goes to 2.
            if (mCurrentItemIndex >= mFoamFileInfoList.Count)
            { mCurrentItemIndex = 0; }

            RefreshDisplay(mCurrentItemIndex);
        }

        #endregion
    }
}
