/*
 * Keeps a stack of overlay view models shown over the GUI. Overlays arrive through
 * OverlayRequestEvent, are added to Items and activated, and are removed when they raise Finished.
 * After each add or remove, RefreshIsTop marks the last item as top and ShowOverlay is reset,
 * which in turn recomputes DisableUnderlyingControls on a background task. Dispose unsubscribes
 * from the request event and from each overlay's Finished event before clearing the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared
{
    public class OverlayManager : NotifyPropertyChangedBase, IDisposable
    {
        private readonly IDisplayManagerBase mInfo;

        private bool mShowOverlay;
        private bool mDisableUnderlyingControls;

        public bool EnablePadding { get; }


        public OverlayManager(IDisplayManagerBase info, GuiTypes guiType)
        {
            // Padding is enabled only for GUI types where the software does not control the
            // operating system.
            EnablePadding = !guiType.DoesGuiTypeSoftwareControlOS();
            mInfo = info;
            Items = info.ObservableCollectionFactory.Create<AbstractOverlayBaseVM>();
            mInfo.EventManager.GetEvent<Events.OverlayRequestEvent>().Subscribe(OnOverlayRequested, ThreadOption.BackgroundThread);
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<Events.OverlayRequestEvent>().Unsubscribe(OnOverlayRequested);
            
            // Need to unsubscribe from all the overlays events
            Items.ModifyCollection(collection =>
            {
                ShowOverlay = false;
                foreach (AbstractOverlayBaseVM overlay in collection)
                {
                    overlay.Finished -= OnOverlayFinished;
                }
                collection.Clear();
            }, false, false);
        }

        private void OnOverlayRequested(AbstractOverlayBaseVM control)
        {
            mInfo.ErrorHandlerFactory.Invoke(() =>
            {
                Items.ModifyCollection(collection =>
                {
                    // Finished is hooked before the overlay is added and activated, so an overlay
                    // that finishes during Activate is still unhooked and removed by
                    // OnOverlayFinished.
                    control.Finished += OnOverlayFinished;
                    
                    // Add it to the collection
                    collection.Add(control);
                    
                    RefreshIsTop(collection);
                    ShowOverlay = true;
                    // The add is reported at the last index because the new overlay was appended
                    // to the end.
                    return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, control, collection.Count - 1);
                }, false);
                try
                {
                    // Activate runs after the collection update; if it throws, the overlay is
                    // hard-cancelled, which may remove it again through OnOverlayFinished, and the
                    // exception is rethrown to the error handler.
                    control.Activate();
                }
                catch(Exception)
                {
                    control.HardCancel(OverlayFinishTypes.HardCancel);
                    throw;
                }
            }, ConditionLocations.OverlayManager_OnOverlayRequested);
        }

        private void OnOverlayFinished(object sender, EventArgs e)
        {
            Items.ModifyCollection(collection =>
            {
                if (sender is AbstractOverlayBaseVM context)
                {
                    context.Finished -= OnOverlayFinished;
                    
                    // Need to check the idx of the one being removed and also the count for later re-calc
                    int targetIdx = collection.IndexOf(context);
                    bool successful = collection.Remove(context);
                    
                    RefreshIsTop(collection);
                    ShowOverlay = collection.Count > 0;

                    // If the overlay was not in the collection, Remove returns false and null is
                    // returned instead of change args, though IsTop and ShowOverlay have still
                    // been refreshed.
                    if (successful)
                    {
                        return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, context, targetIdx);
                    }
                }

                return null;
            }, false);
        }

        private void RefreshIsTop(IList<AbstractOverlayBaseVM> collection)
        {
            for (int i = 0; i < collection.Count; i++)
            {
                // Only the last, most recently added overlay is top; with three items, index 2
                // gets true and indexes 0 and 1 get false.
                collection[i].IsTop = i == collection.Count - 1;
            }
        }

        public bool IsChanged => Items.Any(i => i.IsChanged);

        public bool ShowOverlay
        {
            get => mShowOverlay;
            private set
            {
                mShowOverlay = value;
                // DisableUnderlyingControls is recomputed on a background task, so it can briefly
                // lag ShowOverlay; a single overlay that does not allow click-through is enough to
                // block the controls beneath.
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    if (value)
                    {
                        // Any blocking overlay will need to block the underlying control
                        DisableUnderlyingControls = Items.Any(i => !i.AllowClickThrough);
                    }
                    else
                    {
                        DisableUnderlyingControls = false;
                    }
                });
                OnPropertyChanged(nameof(ShowOverlay));
            }
        }

        public bool IsOverlayShowing(AbstractOverlayBaseVM ignoredOverlay = null)
        {
            if (ignoredOverlay == null)
            {
                return ShowOverlay;
            }
            // With an overlay to ignore, this counts the other items; if Items holds only that
            // overlay, the result is false even while ShowOverlay is true.
            return Items.Count(item => item != ignoredOverlay) > 0;
        }

        public bool DisableUnderlyingControls
        {
            get => mDisableUnderlyingControls;
            private set
            {
                mDisableUnderlyingControls = value;
                OnPropertyChanged(nameof(DisableUnderlyingControls));
            }
        }

        public void ClearAllOverlays(OverlayFinishTypes finishType = OverlayFinishTypes.HardCancel)
        {
            foreach (AbstractOverlayBaseVM control in Items.ToList())
            {
                // HardCancel may finish an overlay, and OnOverlayFinished then removes it from
                // Items, so this loop enumerates a copy.
                control.HardCancel(finishType);
            }
        }

        public List<AbstractOverlayBaseVM> GetChangedOverlays()
        {
            return Items.Where(i => i.IsChanged).ToList();
        }

        /// <summary>
        /// Collection of the overlays currently shown.
        /// Be aware that this can be modified from multiple threads in the GUI.
        /// </summary>
        public ObservableCollectionRangeBase<AbstractOverlayBaseVM> Items { get; }
    }
}
