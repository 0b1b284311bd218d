/*
 * Base view model for a grid of tool display items. A derived class fills Tools through
 * BuildToolsList, and the base wraps that collection in the default WPF collection view, with a
 * text filter and sorts. In the constructor, the collection and view are created on the UI thread
 * before BuildToolsList runs, and the filter and sorts are attached afterwards inside one deferred
 * refresh. Changes to FilterText go through a Delayer before the view is refreshed and an optional
 * callback gets the filter text and chosen drop-down entry. Refresh runs one pass at a time and
 * shares CollectionLock with Dispose.
 */
using Common;
using Database.DisplayClasses;
using GuiShared;
using LocalizedText = ToolControlSystem.LocalizedText.GUIStrings;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GuiShared.ViewModels;
using ToolControlSystem.Interfaces;
using ToolControlGUI.Tools.Filters;
using Database;

namespace ToolControlGUI.Tools
{
   public abstract class AbstractToolListVM<T_TOOLDISPLAY> : NotifyPropertyChangedBase, IToolGridDevice, IFilteredDataGridColumns, IDisposable
      where T_TOOLDISPLAY : class, IToolDisplay
   {
      protected readonly IDisplayManagerInfo mInfo;
      protected int mLocationId;

      public abstract string PrimaryHeader { get; }

      protected abstract void BuildToolsList(int filteredLocationId);
      public ICollectionView ToolsView { get; protected set; }
      public ObservableCollectionRange<T_TOOLDISPLAY> Tools { get; protected set; }

      /// <summary>
      /// Refresh and Dispose hold this lock while they rebuild or walk Tools.
      /// </summary>
      public object CollectionLock { get; } = new object();

      bool mIsDisposed = false;

      #region Left and Right Filters
      public string LeftFilterLabel { get; protected set; } = string.Empty;
      public string LeftFilterToolTip { get; protected set; } = string.Empty;

      bool mRightFilterIsVisible = true;
      public string RightFilterLabel { get; protected set; } = string.Empty;
      public string RightFilterToolTip { get; protected set; } = string.Empty;
      #endregion

      /// <summary>
      /// -1 means no drop-down choice is selected, and GetSelectedFilterChoiceString then returns
      /// (null, null).
      /// </summary>
      protected int mSelectedFilterChoiceIndex = -1;
      string mFilterText = null;
      /// <summary>
      /// Set by derived classes; when null, a filter change only refreshes the view.
      /// </summary>
      protected Action<(string filter, string defineFilter)> mFilterChangeCallback = null;
      readonly Delayer mFilterDelayer;

      readonly object mRefreshLock = new object();
      /// <summary>
      /// True from the start of a Refresh pass until its UI refresh callback runs, and read or
      /// written only under mRefreshLock.
      /// </summary>
      bool mRefreshActive = false;
      (bool update, bool listRebuild) mRefreshPending = (false, false);

      protected AbstractToolListVM(IDisplayManagerInfo info, int filteredLocationId, bool supportsEditInstance = false)
      {
         mInfo = info;
         mLocationId = filteredLocationId;

         // Each FilterText change requests this action, which runs FilterTextChangedDelayed after
         // the Delayer's wait of 1000.
         mFilterDelayer = new Delayer(FilterTextChangedDelayed, 1000);

         // Tools and ToolsView must exist before BuildToolsList fills the collection and the log
         // line below reads Tools.Count.
         ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
         {
            ToolsViewInit();
         });

         var sw = new System.Diagnostics.Stopwatch();
         sw.Start();
         Log.Write("Building Tools List");
         BuildToolsList(mLocationId);
         sw.Stop();
         // For example, 200 tools loaded in 500 msecs log 2.5 per tool.
         Log.Write($"Loading {Tools.Count} tools took {sw.ElapsedMilliseconds} msecs ({sw.ElapsedMilliseconds / (double)Tools.Count:0.0} per tool)");

         // Setting the filter and adding the sorts inside DeferRefresh gives one view refresh when
         // the block ends instead of one per change.
         using (ToolsView.DeferRefresh())
         {
            ToolsView.Filter = ToolsViewFilter;
            ToolsViewAddSorts();
         }

         // The command can execute only when the constructor got supportsEditInstance as true, and
         // the base handler only writes a log line.
         EditInstanceCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AllDialogs,
            handlerTypeOverride: HandlerType.DisplayOverlay)
         {
            CanExecuteDelegate = x => supportsEditInstance,
            ExecuteDelegate = EditInstanceCommandExecute
         };
      }

      /// <summary>
      /// Per implementation of IDispose
      /// </summary>
      public virtual void Dispose()
      {
         // Set before taking CollectionLock, so a Refresh that gets the lock later sees it and
         // stops without touching the disposed items.
         mIsDisposed = true;

         lock (CollectionLock)
         {
            // Only items that implement IDisposable are disposed; the rest are skipped by the
            // null-conditional call.
            foreach (T_TOOLDISPLAY tool in Tools)
            {
               (tool as IDisposable)?.Dispose();
            }
         }
      }

      protected virtual void ToolsViewInit()
      {
         ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
         {
            Tools = new ObservableCollectionRange<T_TOOLDISPLAY>();
            // GetDefaultView hands back the view WPF shares for this collection, so bindings to
            // Tools use the same filter and sorts as ToolsView.
            this.ToolsView = CollectionViewSource.GetDefaultView(Tools);
         });
      }

      protected virtual bool ToolsViewFilter(object item)
      {
         return FilterTextSearch(item as IToolDisplay);
      }

      // fully virtual so that derived classes can make it restrictive 
      protected virtual bool FilterTextSearch(IToolDisplay item)
      {
         return item.ContainsText(FilterText);
      }


      #region IFilteredDataGridColumns implementation
      public virtual List<string> FilterDropDownChoices { get; } = null;

      public bool ShowFilterDropDown
      {
         get
         {
            // The drop-down is shown only when a derived class overrides FilterDropDownChoices
            // with a non-null list.
            return FilterDropDownChoices != null;
         }
      }

      public int SelectedFilterChoiceIndex
      {
         get
         {
            return mSelectedFilterChoiceIndex;
         }
         set
         {
            // Unlike FilterText, a new index refreshes the view at once, and it does so even when
            // the value is unchanged.
            mSelectedFilterChoiceIndex = value;
            OnPropertyChanged(nameof(SelectedFilterChoiceIndex));

            BaseThreadHelper.RefreshOnUIThread(ToolsView, true);
         }
      }

      public virtual bool FilterTextEnabled { get { return true; } }

      public string FilterText
      {
         get
         {
            return mFilterText;
         }
         set
         {
            // Assigning the same text again neither requests the delayed refresh nor raises a
            // change.
            if (mFilterText != value)
            {
               mFilterText = value;

               mFilterDelayer.RequestAction();

               OnPropertyChanged(nameof(FilterText));
            }
         }
      }

      private void FilterTextChangedDelayed()
      {
         BaseThreadHelper.RefreshOnUIThread(ToolsView, true);

         if(mFilterChangeCallback != null)
         {
            // The callback runs on a background task, so its work does not hold up the view
            // refresh.
            ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(()=> 
            {
               // Gets (FilterText, chosen entry) for a valid index, otherwise (null, null).
               mFilterChangeCallback(GetSelectedFilterChoiceString());
            });
         }
      }
      #endregion

      // fully virtual so that derived list types can choose their own sorting, also the derived type will handle the UI Thread Dispatching
      protected virtual void ToolsViewAddSorts()
      {
         ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(()=>
         {
            ToolsView.SortDescriptions.Add(new SortDescription(nameof(IToolDisplay.PrimaryGridData), ListSortDirection.Ascending));
            // Items with equal PrimaryGridData are then ordered by ToolDescriptionString.
            ToolsView.SortDescriptions.Add(new SortDescription(nameof(IToolDisplay.ToolDescriptionString), ListSortDirection.Ascending));
         });
      }


      #region IToolGridDevice interface implementation

      protected virtual void Refresh(bool rebuildList = false)
      {
         // We only want one refresh to happen at a time...if another request comes
         // in while one is active, mark the pending flag and return to the caller.
         // If the pending flag is set add in this call's listRebuild request so
         // that we don't ever miss one.
         lock (mRefreshLock)
         {
            // For example, while a pass is running, Refresh(true) sets pending to (true, true),
            // and a later Refresh(false) keeps listRebuild true because of the OR, so a single
            // follow-up pass will rebuild the list.
            if (mRefreshActive == true)
            {
               mRefreshPending.update = true;
               mRefreshPending.listRebuild |= rebuildList;
               return;
            }
            else
            {
               mRefreshActive = true;
            }
         }

         try
         {
            lock (CollectionLock)
            {
               if (mIsDisposed)
               {
                  Log.Write($"Disposed ... aborting refresh");
                  return;
               }

               // Rebuild the tool list if it was requested
               if (rebuildList)
               {
                  BuildToolsList(mLocationId);
               }

               // The hook runs under CollectionLock, after any rebuild, and learns whether the
               // list was rebuilt.
               RefreshSpecialHandler(rebuildList);

               //Trigger UI Update now...
               BaseThreadHelper.RefreshOnUIThread(ToolsView, isAsync: true, callback: () =>
               {
                  lock (mRefreshLock)
                  {
                     // The active flag is cleared only here, so a pass counts as active until the
                     // UI refresh has finished.
                     mRefreshActive = false;

                     if (mRefreshPending.update == true)
                     {
                        // Copied first because mRefreshPending is reset below before the
                        // background Refresh reads it.
                        var pendingRebuild = mRefreshPending.listRebuild;

                        //Finished the UI update...if another request came in while 
                        //we were busy  then call it again...recursively
                        ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                        {
                           Refresh(pendingRebuild);
                        });
                     }
                     mRefreshPending = (false, false);
                  }
               });
            } // lock
         }
         catch
         {
            lock (mRefreshLock)
            {
               // If the build or the hook throws, the flag is cleared so later Refresh calls are
               // not all turned into pending requests, and the exception is rethrown.
               mRefreshActive = false;
            }
            throw;
         }
      }
      protected virtual void RefreshSpecialHandler(bool listRebuilt)
      {
         // the derived classes will implement this if something special is needed
      }


      T_TOOLDISPLAY mSelectedTool;
      public T_TOOLDISPLAY SelectedTool
      {
         get
         {
            return mSelectedTool;
         }
         set
         {
            // With the class constraint this is a reference comparison, so only a different object
            // raises the change.
            if (mSelectedTool != value)
            {
               mSelectedTool = value;
               OnPropertyChanged(nameof(SelectedTool));
            }
         }
      }

      public ICommand EditInstanceCommand { get; }
      protected virtual void EditInstanceCommandExecute(object selectedItem)
      {
         Log.Write("Not Implemented");
      }

      public bool SupportsFilters { get; protected set; } = false;

      bool mLeftFilterIsActive = false;
      public bool LeftFilterIsActive
      {
         get
         {
            return mLeftFilterIsActive;
         }
         set
         {
            if(mLeftFilterIsActive != value)
            {
               mLeftFilterIsActive = value;
               OnLeftFilterChanged();
            }
            // PropertyChanged is raised on every assignment, but the filter hook runs only when
            // the value really changes.
            OnPropertyChanged(nameof(LeftFilterIsActive));
         }
      }

      protected virtual void OnLeftFilterChanged()
      {
         // Left does nothing by default
      }

      public bool RightFilterIsVisible
      {
         get
         {
            return mRightFilterIsVisible;
         }
         set
         {
            mRightFilterIsVisible = value;
            OnPropertyChanged(nameof(RightFilterIsVisible));
         }
      }

      bool mRightFilterIsActive = false;
      public bool RightFilterIsActive
      {
         get
         {
            return mRightFilterIsActive;
         }
         set
         {
            if(mRightFilterIsActive != value)
            {
               mRightFilterIsActive = value;
               OnRightFilterChanged();
            }
            OnPropertyChanged(nameof(RightFilterIsActive));
         }
      }

      protected virtual void OnRightFilterChanged()
      {
         // Right does nothing by default
      }

      public bool EmphasizeLocationDisplay
      {
         get
         {
            return false;
         }
      }

      public bool IsFilterVisible
      {
         get { return false; }
      }

      private (string, string) GetSelectedFilterChoiceString()
      {
         // For example, with three choices, index 3 or -1 gives (null, null) and index 1 gives the
         // filter text with the second choice.
         if (SelectedFilterChoiceIndex < 0 || SelectedFilterChoiceIndex >= FilterDropDownChoices.Count())
         {
            return (null, null);
         }
         else
         {
            return (FilterText, FilterDropDownChoices[SelectedFilterChoiceIndex]);
         }
      }
      #endregion
   }
}
