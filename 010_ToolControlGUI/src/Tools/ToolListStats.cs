/*
 * Summarises a set of tools for one audience as counts and flags, each exposed as a property that
 * notifies only when its value actually changes. Refresh recomputes every count from a tool
 * sequence, a verification-count delegate and an optional list of tools in process. It then
 * derives IsAllGood from those counts and from DeviceHasAlerts. Refresh reads DeviceHasAlerts but
 * never sets it, so callers must set it beforehand. A change in NumManagedOut also calls the
 * optional callback given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Database;
using Database.DisplayClasses;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class ToolListStats : NotifyPropertyChangedBase
    {
        private int mNumIssued, mNumIssuedConsumable, mNumAlerts, mNumStatuses, mNumManagedOut, mNumNeedsVerify, mNumForPickUp, mNumForDelivery;
        private bool mIsAllGood, mDeviceHasAlerts;
        private string mDisplayName;
        /// <summary>
        /// May be null; it is then skipped when NumManagedOut changes.
        /// </summary>
        private Action mNumManagedOutChanged;

        public int NumIssued
        {
            get => mNumIssued;
            set
            {
                if (mNumIssued != value)
                {
                    mNumIssued = value;
                    OnPropertyChanged(nameof(NumIssued));
                }
            }
        }

        public int NumIssuedConsumable
        {
            get => mNumIssuedConsumable;
            set
            {
                if (mNumIssuedConsumable != value)
                {
                    mNumIssuedConsumable = value;
                    OnPropertyChanged(nameof(NumIssuedConsumable));
                }
            }
        }

        public int NumAlerts
        {
            get => mNumAlerts;
            set
            {
                if (mNumAlerts != value)
                {
                    mNumAlerts = value;
                    OnPropertyChanged(nameof(NumAlerts));
                }
            }
        }

        public int NumStatuses
        {
            get => mNumStatuses;
            set
            {
                if (mNumStatuses != value)
                {
                    mNumStatuses = value;
                    OnPropertyChanged(nameof(NumStatuses));
                }
            }
        }

        public int NumManagedOut
        {
            get => mNumManagedOut;
            set
            {
                if (mNumManagedOut != value)
                {
                    mNumManagedOut = value;
                    OnPropertyChanged(nameof(NumManagedOut));
                    // The callback runs only on a real change, after the property's own
                    // notification.
                    mNumManagedOutChanged?.Invoke();
                }
            }
        }

        public int NumNeedsVerify
        {
            get => mNumNeedsVerify;
            set
            {
                if (mNumNeedsVerify != value)
                {
                    mNumNeedsVerify = value;
                    OnPropertyChanged(nameof(NumNeedsVerify));
                }
            }
        }

        public int NumForPickUp
        {
            get => mNumForPickUp;
            set
            {
                if (mNumForPickUp != value)
                {
                    mNumForPickUp = value;
                    OnPropertyChanged(nameof(NumForPickUp));
                }
            }
        }

        public int NumForDelivery
        {
            get => mNumForDelivery;
            set
            {
                if (mNumForDelivery != value)
                {
                    mNumForDelivery = value;
                    OnPropertyChanged(nameof(NumForDelivery));
                }
            }
        }


        public bool IsAllGood
        {
            get => mIsAllGood;
            set
            {
                if (mIsAllGood != value)
                {
                    mIsAllGood = value;
                    OnPropertyChanged(nameof(IsAllGood));
                }
            }
        }

        /// <summary>
        /// Set from outside; Refresh only reads it when computing IsAllGood.
        /// </summary>
        public bool DeviceHasAlerts
        {
            get => mDeviceHasAlerts;
            set
            {
                if (mDeviceHasAlerts != value)
                {
                    mDeviceHasAlerts = value;
                    OnPropertyChanged(nameof(DeviceHasAlerts));
                }
            }
        }

        public string DisplayName
        {
            get => mDisplayName;
            set
            {
                if (mDisplayName != value)
                {
                    mDisplayName = value;
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        /// <param name="additionalAllGoodCheck">This is used as an extra check, for AllUsers, if we have tools checked out for other employee</param>
        public void Refresh(IEnumerable<ToolDisplay> tools, Func<int> verifyCountGet, List<(WcfToolInProcess check, IDropOffToolDisplay display)> toolsInProcess, bool additionalAllGoodCheck = true)
        {
            // Managed-out-of-box tools are left out of the issued and alert counts and counted
            // only in NumManagedOut. For example, given a returnable issued tool, a returnable
            // issued managed-out tool and an alerted managed-out tool, NumIssued is 1,
            // NumManagedOut is 2 and NumAlerts is 0.
            NumIssued = tools.Count(t => t.IsIssuedReturnable && !t.IsManagedOutOfBox);
            NumIssuedConsumable = tools.Count(t => t.IsIssuedNonReturnable && !t.IsManagedOutOfBox);
            NumManagedOut = tools.Count(t => t.IsManagedOutOfBox);
            NumAlerts = tools.Count(t => t.IsStatusAlerted && !t.IsManagedOutOfBox);
            // Counts tools with at least one active status, managed-out tools included.
            NumStatuses = tools.Count(t => t.ToolStatusesCollection.Count(ts => ts.IsActive) > 0);
            // A null delegate counts as zero tools needing verification.
            NumNeedsVerify = verifyCountGet != null ? verifyCountGet() : 0;
            // Entries are split by destination employee: those with no DestEmpId count for
            // pick-up, the rest for delivery. For example, three entries with DestEmpId null, 4
            // and 9 give 1 and 2. A null list gives 0 for both.
            NumForPickUp = toolsInProcess != null ? toolsInProcess.Where(x => x.check.DestEmpId == null).Count() : 0;
            NumForDelivery = toolsInProcess != null ? toolsInProcess.Where(x => x.check.DestEmpId != null).Count() : 0;
            // NumManagedOut and NumStatuses do not affect the result. Any in-process entry, a
            // device alert, a false additionalAllGoodCheck, or a nonzero issued, consumable, alert
            // or verify count makes it false.
            IsAllGood = additionalAllGoodCheck && !DeviceHasAlerts && !(toolsInProcess?.Count > 0) && NumIssued == 0 && NumIssuedConsumable == 0 && NumAlerts == 0 && (NumNeedsVerify == 0);
        }

        public ToolListStats(string displayName, Action numManagedOutChanged)
        {
            // Set through the property, so a change notification is raised during construction.
            DisplayName = displayName;
            mNumManagedOutChanged = numManagedOutChanged;
        }
    }
}
