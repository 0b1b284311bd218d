/*
 * Backs an ID card for a personal tool: the tool and extra text are set directly through the
 * public ChangeSelection overload, and the card shows the tool's part number as its name and its
 * description as the subtitle. Selection by id and creating new items are not supported and throw.
 */
using System;
using System.Windows;
using System.Windows.Media;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.PersonalTools
{
    public class PersonalToolIdCardVM : AbstractIdCard
    {
        private WcfPersonalTool mPersonalTool;
        public PersonalToolIdCardVM(IDisplayManagerInfo info): base(info)
        {
        }

        public void ChangeSelection(WcfPersonalTool personalTool, string additionalInfo)
        {
            mPersonalTool = personalTool;
            AdditionalInfo = additionalInfo;
        }

        /// <summary>
        /// Both names are null until a tool has been selected.
        /// </summary>
        public override string DisplayName => mPersonalTool?.PartNumber;
        public override string SubName => mPersonalTool?.Description;
        protected override void ChangeSelection(int id)
        {
            throw new NotSupportedException();
        }

        protected override void CreateNew(int homeLocationId)
        {
            throw new NotSupportedException();
        }

        protected override ImageSource GetImage()
        {
            // The large and mini images use the same resource; the as cast yields null if that
            // resource is not a BitmapImage.
            return Application.Current.FindResource("PersonalTools_Image") as System.Windows.Media.Imaging.BitmapImage;
        }

        protected override ImageSource GetMiniImage()
        {
            return Application.Current.FindResource("PersonalTools_Image") as System.Windows.Media.Imaging.BitmapImage;
        }
    }
}
