/*
 * Shows several image overlays in a grid with a given number of columns, and lets the user open
 * any one of them on its own. The image collection, and a grouped view over mButtonChoices, are
 * created through the UI-thread helper so bindings can use them. An optional repeating timer
 * refreshes the footer from mInfo.IdAndTimeStamp at an interval of 5000. On finish, the timer is
 * stopped and every child overlay is cancelled before the base class finishes. Subclasses can
 * override the launch command's execute and can-execute methods.
 */
#region

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Common.Timers;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

#endregion

namespace ToolControlGUI.Shared.Images {
  /// <summary>
  ///   View model to be used by the Multi-Image overlay. Functions as a simple wrapper around an Observable collection of
  ///   AbstractImageOverlayVMs, that allows for bindings
  /// </summary>
  public class MultiImageOverlayVM : AbstractStandardDeviceOverlayVM {
    protected IDisplayManagerInfo mInfo;
    private string mUserInstructions;
    protected ObservableCollectionRange<ScreenObjectSelectorDisplay> mButtonChoices;
    private string mFooter;
    private RepeatingTimer mFooterRefreshTimer;

    public MultiImageOverlayVM(IEnumerable<AbstractImageOverlayVM> imageOverlays, IDisplayManagerInfo info,
      int numImageColumns, bool showIdAndTime = true) : base("", info, HelpMenuKey.Undefined) {
      mInfo = info;

      NumImageColumns = numImageColumns;

      LaunchSingleImageOverlayCommand = new AdvancedCommand(info.ErrorHandlerFactory,
        ConditionLocations.MultiImageOverlayVM_LaunchSingleImageOverlayCommand) {
          CanExecuteDelegate = x => { return LaunchSingleImageOverlayCommandCanExecute(); },
          ExecuteDelegate = x => { LaunchSingleImageOverlayCommandExecute((AbstractImageOverlayVM)x); }
        };
      // The input is copied to a list on the calling thread, so the enumerable is read only once,
      // before the UI-thread delegate uses it.
      var imageOvelayList = imageOverlays.ToList();
      ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => {
        ImageOverlays = new ObservableCollectionRange<AbstractImageOverlayVM>(imageOvelayList);

        mButtonChoices = new ObservableCollectionRange<ScreenObjectSelectorDisplay>();
        ButtonChoicesCollectionView = CollectionViewSource.GetDefaultView(mButtonChoices);
        // Items in the view are grouped by the value of their Grouping property.
        var groupDescription = new PropertyGroupDescription("Grouping");
        ButtonChoicesCollectionView.GroupDescriptions.Add(groupDescription);
      });

      //footer timer
      if (showIdAndTime) {
        mFooterRefreshTimer = new RepeatingTimer(() => { Footer = mInfo.IdAndTimeStamp(); }, 5000);
        mFooterRefreshTimer.Start();
      }
    }

    /// <summary>
    ///   Current image overlays, in column order
    /// </summary>
    public ObservableCollectionRange<AbstractImageOverlayVM> ImageOverlays { get; private set; }

    public int NumImageColumns { get; }

    public ICollectionView ButtonChoicesCollectionView { get; private set; }

    public override string UserInstructions {
      get { return mUserInstructions; }
      protected set {
        mUserInstructions = value;
        OnPropertyChanged("UserInstructions");
      }
    }

    protected override void OnFinished() {
      // Disposing and then clearing the timer stops further footer updates. The null-conditional
      // call also covers the case where showIdAndTime was false and no timer was created.
      mFooterRefreshTimer?.Dispose();
      mFooterRefreshTimer = null;

      // ToList takes a snapshot, so the loop does not iterate the live collection if a child's
      // cancel changes it. Each child is cancelled so that none stays open after this overlay
      // closes.
      ImageOverlays.ToList().ForEach(o => { o.CancelCommand.Execute(null); });

      base.OnFinished();
    }

    #region Commands

    public ICommand LaunchSingleImageOverlayCommand { get; }

    /// <summary>
    ///   The command executed when the user clicks a single image. Takes the image overlay to launch.
    /// </summary>
    protected virtual void LaunchSingleImageOverlayCommandExecute(AbstractImageOverlayVM imageOverlay) {
      // The command casts its parameter to AbstractImageOverlayVM before calling this method, so
      // the bound command parameter must be an image overlay.
      imageOverlay.Launch();
    }

    /// <summary>
    ///   The can execute delegate for the LaunchSingleImageOverlay command. True by default
    /// </summary>
    protected virtual bool LaunchSingleImageOverlayCommandCanExecute() { return true; }

    public string Footer {
      get { return mFooter; }
      set {
        mFooter = value;
        OnPropertyChanged("Footer");
      }
    }

    #endregion
  }
}
