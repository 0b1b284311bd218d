/*
 * Collects a display name and description for an attachment, and also a link when built for one,
 * then hands them back through a callback when the user finishes. The constructor used fixes the
 * mode. The file constructor stores the tuple callback and prefills the name. The link constructor
 * stores the link callback and sets ShowLink. FinishCommandExecute checks ShowLink to choose which
 * callback to invoke.
 */
#region

using System;
using GuiShared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

#endregion

namespace ToolControlGUI.Shared.FileManagement.Attachments {
  public class AttachmentInfoEditorVM : AbstractStandardDeviceOverlayVM {
    private readonly Action<(string DisplayName ,string Description)> mFileCallback;
    private readonly Action<WcfAttachmentFileInfo> mLinkCallback;

    /// <summary>
    ///   Display/required hook for adding special edit options for links
    /// </summary>
    public bool ShowLink { get; }

    public AttachmentInfoEditorVM(IDisplayManagerInfo info, Action<(string, string)> callback, string fileName) : base(
      GUIStrings.Editing + ": " + GUIStrings.Attachment, info, HelpMenuKey.Undefined) {
      ShowLink = false;
      mFileCallback = callback;
      DisplayName = fileName;
    }

    public AttachmentInfoEditorVM(IDisplayManagerInfo info, Action<WcfAttachmentFileInfo> callback) : base(
      GUIStrings.Editing + ": " + GUIStrings.Attachment, info, HelpMenuKey.Undefined) {
      ShowLink = true;
      mLinkCallback = callback;
      // Prefills the scheme so the user types only the rest. FinishCommandExecute passes this text
      // to the Uri constructor, which throws if the text is not a valid URI.
      FileLink = "file:";
    }

    public string DisplayName { get; set; }

    public string Description { get; set; }

    public string FileLink { get; set; }

    protected override void FinishCommandExecute() {
      if (ShowLink) {
        //pass the info back
        mLinkCallback?.Invoke(new WcfAttachmentFileInfo(-1, DisplayName, Description,
          Info.CurrentEmployee.Id, new Uri(FileLink)));
      }
      else {
        //pass the info back
        mFileCallback?.Invoke((DisplayName, Description));
      }

      //bye bye
      base.FinishCommandExecute();
    }

    /// <summary>
    /// Finishing is always allowed, even when the name or description is empty.
    /// </summary>
    protected override bool FinishCommandCanExecute() { return true; }
  }
}
