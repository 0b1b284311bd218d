/*
 * Provides the technical support overlay: phone, email and website are read from application
 * resources at construction, and the website also drives a launch command and a QR code image. The
 * overlay can be cancelled but not finished, and it hands back no update. Selecting, creating,
 * deleting and restoring items are not supported and throw.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.TechnicalSupport
{
    public class SupportContactInfoVM : AbstractMainEditorVM, IStandardOverlayContent
    {
        public SupportContactInfoVM(IDisplayManagerInfo info) : base(info, 0, false)
        {
            // FindResource throws if a key is missing, and the as cast leaves the property null if
            // the resource is not a string.
            PhoneNumber = Application.Current.FindResource("BrandedPhone_TechSupport") as string;
            Email = Application.Current.FindResource("BrandedEmail_TechSupport") as string;
            Url = Application.Current.FindResource("BrandedWebsite_TechnicalSupport") as string;

            // The command is disabled when the GUI runs as a device; otherwise it passes the
            // support URL to Process.Start.
            LaunchSupportUrlCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.TechnicalSuppoortLaunchUrl_Use, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = (o) => !info.GuiType.IsDevice(),
                ExecuteDelegate = (o) => Process.Start(Url)
            };
            // The QR image is built once from the URL here, so assigning Url later does not change
            // it.
            QrImage = QROverlayVM.TextToQrImageSource(Url);
        }

        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Url { get; set; }

        public event Action UpdateInfoRequested;

        public ICommand LaunchSupportUrlCommand { get; }

        public BitmapImage QrImage { get; }

        public bool CanFinish { get { return false; } }
        public bool FinishRequest()
        {
            return true;
        }

        public bool CanCancel { get { return true; } }
        public bool CancelRequest()
        {
            return true;
        }

        protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
        {
            throw new NotSupportedException();
        }

        public override void CreateNewItem(Action<bool> OnCreateNewResult, int? previouslySelectedItemId)
        {
            throw new NotSupportedException();
        }

        public override void GetUpdate(Action<GuiShared.GuiUpdaters.IGuiUpdaterManager> callback)
        {
            // Answers with null every time instead of an update manager.
            callback(null);
        }

        public override GuiShared.GuiUpdaters.IGuiUpdaterManager GetUpdateForDeleteOrRestore(bool restore)
        {
            throw new NotSupportedException();
        }
    }
}
