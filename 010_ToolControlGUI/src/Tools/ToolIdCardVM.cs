using System;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Common;

using Database;

using GuiShared;
using GuiShared.ViewModels;

using ToolControlGUI.AdminClient;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;

using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// The class that controls the display of a tool.
    /// </summary>
    public class ToolIdCardVM : AbstractIdCard, IObjectEditorSubUI, IDisposable
    {
        private string mDisplayName;

        private string mSubName;

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public override string DisplayName
        {
            get
            {
                return mDisplayName;
            }
        }

        /// <summary>
        /// Sets the display name
        /// </summary>
        /// <param name="displayName"></param>
        private void SetDisplayName(string displayName)
        {
            mDisplayName = displayName;
            OnPropertyChanged(nameof(DisplayName));
        }
        /// <summary>
        /// Gets the sub name.
        /// </summary>
        /// <value>
        /// The sub name.
        /// </value>
        public override string SubName
        {
            get
            {
                return mSubName;
            }
        }
        /// <summary>
        /// Sets the sub name
        /// </summary>
        /// <param name="subName"></param>
        private void SetSubName(string subName)
        {
            mSubName = subName;
            OnPropertyChanged(nameof(SubName));
        }

        /// <summary>
        /// The master tool.
        /// </summary>
        protected WcfMasterTool mMasterTool;

        private AbstractToolDisplay mToolDisplay;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="info"></param>
        public ToolIdCardVM(IDisplayManagerInfo info) : base(info) { }

        /// <summary>
        /// Method to handle getting the image.
        /// </summary>
        /// <returns></returns>
        protected override ImageSource GetImage()
        {
            // The full image comes from the current master tool, so mMasterTool must be set before
            // the image is requested.
            return new MasterToolImageGetter(mMasterTool, mInfo).ImageSource;
        }

        /// <summary>
        /// Method to handle getting the mini image.
        /// </summary>
        /// <returns></returns>
        protected override ImageSource GetMiniImage()
        {
            // The mini image is always the shared "Tool_Image" resource, whatever tool is
            // selected; the cast yields null if that resource is not a BitmapImage.
            return Application.Current.FindResource("Tool_Image") as BitmapImage;
        }

        /// <summary>
        /// Method to handle loading the properties from the tool display
        /// </summary>
        private void LoadPropertiesFromToolDisplay()
        {
            // Both lookups are null-conditional, so a null tool display leaves the master tool,
            // display name and sub name all null instead of throwing.
            mMasterTool = mToolDisplay?.MasterTool;
            // Newlines are stripped so the grid text fits the single-line name fields of the card.
            SetDisplayName(mToolDisplay?.PrimaryGridData?.RemoveNewLines());
            SetSubName(mToolDisplay?.ToolDescriptionString?.RemoveNewLines());
        }

        /// <summary>
        /// Method to handle loading the properties from the master
        /// </summary>
        protected void LoadPropertiesFromMaster()
        {
            SetDisplayName(mMasterTool?.PartNumber);
            SetSubName(mMasterTool?.Description);
        }

        /// <summary>
        /// Method to handle creating a new tool.
        /// </summary>
        /// <param name="homeLocationId"></param>
        protected override void CreateNew(int homeLocationId)
        {
            // A blank master tool is used so the name fields and image getter have an object to
            // read rather than null.
            mMasterTool = new WcfMasterTool();
            LoadPropertiesFromMaster();
            // Clearing the image after each selection change makes the next read rebuild it from
            // the new master tool.
            DisplayImage = null;
        }

        /// <summary>
        /// Method to handle changing the selection of a tool.
        /// </summary>
        /// <param name="id"></param>
        protected override void ChangeSelection(int id)
        {
            // The connection is closed before the properties load, so only the lookup holds it
            // open.
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                mMasterTool = new Database.Getters.WcfMasterToolGetter(conn, mInfo.UserDefinedFieldCache).GetByToolId(id);
            }
            LoadPropertiesFromMaster();
            DisplayImage = null;
        }

        /// <summary>
        /// Method to handle changing the selection of a tool based on the master.
        /// </summary>
        /// <param name="masterTool">The master tool.</param>
        /// <param name="additionalInfo">The additional information.</param>
        public void ChangeSelection(WcfMasterTool masterTool, string additionalInfo)
        {
            mMasterTool = masterTool;
            LoadPropertiesFromMaster();
            AdditionalInfo = additionalInfo;
            DisplayImage = null;
        }

        /// <summary>
        /// Method to handle changing the selection of a tool based on the tool display.
        /// </summary>
        /// <param name="toolDisplay">The tool display.</param>
        /// <param name="additionalInfo">The additional information.</param>
        public void ChangeSelection(AbstractToolDisplay toolDisplay, string additionalInfo)
        {
            // The previous master tool is replaced from the display, so an earlier master-only
            // selection does not linger.
            mToolDisplay = toolDisplay;
            LoadPropertiesFromToolDisplay();
            AdditionalInfo = additionalInfo;
            DisplayImage = null;
        }
    }
}
