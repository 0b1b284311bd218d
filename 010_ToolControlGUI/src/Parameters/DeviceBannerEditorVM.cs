/*
 * Edits the device banner: whether it is shown, its text, and its font size, chosen from a fixed
 * list of NameId options whose Id is the point size. RefreshDisplay derives the enabled flag from
 * whether the stored text is non-empty and maps the stored size onto an option. GetUpdate turns
 * the three values back into DeviceBanner and DeviceBannerFontSize.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Parameters
{
    public class DeviceBannerEditorVM : AbstractServiceParametersEditorVM
    {
        private const int DefaultBannerFontSize = 28;

        private string mBannerText;
        private bool mBannerEnabled;
        private IScreenObject mSelectedFontSizeOption;

        protected override Permissions CanEditPermission => Permissions.EditDeviceAccess;

        protected override bool DiscardUserEditsOnUpdate => false;

        public DeviceBannerEditorVM(IDisplayManagerInfo info, System.Func<bool> isChangedCallback) : base(info, isChangedCallback)
        {
            // Each option's Id is the size sent in the update and its name is the label. 28 is the
            // default, and it is also the fallback when a stored size is not in this list.
            FontSizeOptions = new List<IScreenObject> {
                new NameId(36, "36"),
                new NameId(32, "32"),
                new NameId(DefaultBannerFontSize, "28 (" + GUIStrings.Default + ")"),
                new NameId(24, "24"),
                new NameId(20, "20"),
                new NameId(18, "18"),
                new NameId(16, "16"),
                new NameId(14, "14"),
                new NameId(12, "12")
            };

            RefreshDisplay();
        }
        
        public string BannerText
        {
            get => mBannerText;
            set
            {
                mBannerText = value;
                // Any assignment sets IsChanged, even one that repeats the current text.
                IsChanged = true;
                OnPropertyChanged("BannerText");
            }
        }

        public bool BannerEnabled
        {
            get => mBannerEnabled;
            set
            {
                mBannerEnabled = value;
                IsChanged = true;
                OnPropertyChanged("BannerEnabled");
            }
        }

        public List<IScreenObject> FontSizeOptions { get; }

        public IScreenObject SelectedFontSizeOption
        {
            get => mSelectedFontSizeOption;
            set
            {
                // Unlike the text and enabled setters, this one sets IsChanged only when a
                // different option is chosen.
                if(mSelectedFontSizeOption != value)
                {
                    mSelectedFontSizeOption = value;
                    IsChanged = true;
                }

                OnPropertyChanged("SelectedFontSizeOption");
            }
        }
        //--------Init-----------
        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            mBannerEnabled = !string.IsNullOrEmpty(serviceParams.DeviceBanner);
            mBannerText = mBannerEnabled ? serviceParams.DeviceBanner : string.Empty;
            // A null stored size becomes 28 before the lookup.
            var selectedFont = serviceParams.DeviceBannerFontSize ?? DefaultBannerFontSize;
            //find in option                        
            mSelectedFontSizeOption = FontSizeOptions.FirstOrDefault(f => f.Id == selectedFont);
            // A stored size with no matching option, for example 22, selects the 28 option
            // instead.
            if (mSelectedFontSizeOption == null)
            {
                mSelectedFontSizeOption = FontSizeOptions.FirstOrDefault(f => f.Id == DefaultBannerFontSize);
            }
        }

        protected override WcfServiceParameters GetUpdate()
        {
            WcfServiceParameters update = new WcfServiceParameters();

            if (BannerEnabled)
            {
                update.DeviceBanner = BannerText;
                // If no option is selected, the default 28 is sent.
                update.DeviceBannerFontSize = mSelectedFontSizeOption?.Id ?? DefaultBannerFontSize;
            }
            else
            {
                update.DeviceBanner = string.Empty;//if empty, device won't display banner
                update.DeviceBannerFontSize = null;//if empty, device will use default banner param
            }

            return update;
        }
    }
}
