/*
 * Wraps a file selection dialog so that callers receive the chosen path through a callback. The
 * first constructor takes a single-path callback and lets the caller choose open or save mode. The
 * second takes a multi-path callback and is always in open mode with SupportsMultiSelect set. The
 * view reads the read-only properties to set up the dialog, then reports the result through
 * whichever of PickFile or PickMultiFiles matches the mode.
 */
#region

using System;
using System.Windows;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;

#endregion

namespace ToolControlGUI.Shared.FileManagement {
  /// <summary>
  ///   ViewModel for file picker. Requires callback to execute on file pick (so programs know where the file is)
  /// </summary>
  public class FilePickerOverlayVM : AbstractOverlayVM {
    private readonly Action<string> mCallback;
    private readonly Action<string[]> mMultiCallback;

    public FilePickerOverlayVM(string title, FilePickerTypes type, bool fileIsBeingOpened, Action<string> callback,
      IDisplayManagerInfo info, string defaultFileName = null) : base(info) {
      mCallback = callback;
      FileType = type;
      ModeIsOpen = fileIsBeingOpened;
      DialogTitle = title;
      DefaultFileName = defaultFileName;
      SupportsMultiSelect = false;
    }

    public FilePickerOverlayVM(string title, FilePickerTypes type, Action<string[]> callback, IDisplayManagerInfo info,
      string defaultFileName = null) : base(info) {
      mMultiCallback = callback;
      FileType = type;
      ModeIsOpen = true; // If the callback handles multiple files then they are being opened.
      DialogTitle = title;
      DefaultFileName = defaultFileName;
      SupportsMultiSelect = true;
    }

    public FilePickerTypes FileType { get; }
    public bool ModeIsOpen { get; }
    public string DialogTitle { get; }
    public string DefaultFileName { get; }
    public bool SupportsMultiSelect { get; }

    public void PickFile(string filePath) {
      // A null path means the selection was cancelled. It is only logged, and the callback still
      // runs with null, so callers must handle that case. OnFinished runs before the callback.
      if (filePath == null) { Log.Write("User cancelled selection"); }
      OnFinished();
      mCallback?.Invoke(filePath);
    }

    public void PickMultiFiles(string[] filePaths) {
      // Both null and an empty array count as a cancel. Either one is passed on to the callback
      // unchanged.
      if (filePaths == null || filePaths.Length == 0) { Log.Write("User cancelled selection"); }
      OnFinished();
      mMultiCallback?.Invoke(filePaths);
    }
  }
}
