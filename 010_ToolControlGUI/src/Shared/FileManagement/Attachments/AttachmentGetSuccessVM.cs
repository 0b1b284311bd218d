/*
 * Shows the result of a successful attachment retrieval and gives the user three ways out:
 * dismiss, show the saved file in Windows Explorer, or open the file. Each button is bound to a
 * command whose execute delegate calls a private method. Each of those methods ends by calling
 * OnFinished, so the overlay finishes after any choice. All path text shown to the user comes from
 * the FileInfo passed to the constructor.
 */
#region

using System.IO;
using System.Windows.Input;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;

#endregion

namespace ToolControlGUI.Shared.FileManagement.Attachments {
  /// <summary>
  ///   A simple overlay that displays a success message to the user if their attachment retrieval
  ///   Succeeded
  /// </summary>
  public class AttachmentGetSuccessVM : AbstractOverlayVM {
    private readonly FileInfo mAttachmentInfo;

    public AttachmentGetSuccessVM(IDisplayManagerInfo info, FileInfo attachmentInfo) : base(info) {
      mAttachmentInfo = attachmentInfo;

      SuccessOkCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AttachmentGetSuccessVM_SuccessOkCommand) {
        CanExecuteDelegate = x => { return true; }, ExecuteDelegate = x => { SuccessOkCommandExecute(); }
      };
      OpenExplorerCommand =
        new AdvancedCommand(info.ErrorHandlerFactory,
          ConditionLocations.AttachmentGetSuccessVM_OpenExplorerCommand) {
            CanExecuteDelegate = x => { return true; }, ExecuteDelegate = x => { OpenExplorerCommandExecute(); }
          };
      LaunchFileCommand = new AdvancedCommand(info.ErrorHandlerFactory,
        ConditionLocations.AttachmentGetSuccessVM_LaunchFileCommand) {
          CanExecuteDelegate = x => { return true; }, ExecuteDelegate = x => { LaunchFileCommandExecute(); }
        };
    }

    public string FullName => mAttachmentInfo.FullName;

    public string Filename => mAttachmentInfo.Name;

    public string Directory => mAttachmentInfo.Directory.FullName;

    #region SuccessOkCommand

    public ICommand SuccessOkCommand { get; }

    private void SuccessOkCommandExecute() { OnFinished(); }

    #endregion

    #region OpenExplorerCommand

    public ICommand OpenExplorerCommand { get; }

    private void OpenExplorerCommandExecute() {
      var path = Path.GetFullPath(mAttachmentInfo.FullName);
      // The /select switch makes Explorer open the containing folder with this file selected. The
      // path is wrapped in quotes so spaces in it do not split the argument.
      System.Diagnostics.Process.Start("explorer.exe", "/select," + "\"" + path + "\"");
      OnFinished();
    }

    #endregion

    #region LaunchFileCommand

    public ICommand LaunchFileCommand { get; }

    private void LaunchFileCommandExecute() {
      var path = Path.GetFullPath(mAttachmentInfo.FullName);
      // Passing only the quoted path, with no program named, leaves the choice of program to the
      // shell's association for the file's type.
      System.Diagnostics.Process.Start("\"" + path + "\"");
      OnFinished();
    }

    #endregion
  }
}
