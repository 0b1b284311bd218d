/*
 * Edits the issued-tools past-due time length, stored in minutes, where 0 means off. The value is
 * shown as Days, Hours and Minutes text fields; each one rebuilds TimeLength, whose setter
 * validates the total minutes. RefreshDisplay splits the stored minutes into an enabled flag and a
 * TimeSpan, and GetUpdate joins them back.
 */
using System;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Parameters
{
    public class IssuedToolPastDueTimeVM : AbstractServiceParametersEditorVM
    {
        private bool mEnabled;
        private TimeSpan mTimeLength;

        protected override Permissions CanEditPermission => Permissions.EditDeviceAccess;

        protected override bool DiscardUserEditsOnUpdate => false;

        public IssuedToolPastDueTimeVM(IDisplayManagerInfo info, Func<bool> isChangedCallback) : base(info, isChangedCallback)
        {
            RefreshDisplay();
        }

        public bool Enabled
        {
            get => mEnabled;
            set
            {
                if (value != mEnabled)
                {
                    mEnabled = value;
                    IsChanged = true;
                }
                OnPropertyChanged("Enabled");
            }
        }

        public string Days
        {
            get => mTimeLength.Days.ToString();
            set
            {
                // Non-numeric text only sets IsChanged and keeps the old value. A number rebuilds
                // the TimeSpan with seconds dropped: for example, Days "2" on 0d 3h 15m gives 2d
                // 3h 15m, which is 3075 minutes.
                if (int.TryParse(value, out int days))
                {
                    if (days != mTimeLength.Days)
                    {
                        IsChanged = true;
                        TimeLength = new TimeSpan(days, mTimeLength.Hours, mTimeLength.Minutes, 0);
                    }
                }
                else
                {
                    IsChanged = true;
                }
            }
        }
        public string Hours
        {
            get => mTimeLength.Hours.ToString();
            set
            {
                if (int.TryParse(value, out int hours))
                {
                    if (hours != mTimeLength.Hours)
                    {
                        IsChanged = true;
                        // TimeSpan normalises overflow: Hours "25" on 0d 0h 10m gives 1d 1h 10m,
                        // so the Hours field then reads 1.
                        TimeLength = new TimeSpan(mTimeLength.Days, hours, mTimeLength.Minutes, 0);
                    }
                }
                else
                {
                    IsChanged = true;
                }
            }
        }
        public string Minutes
        {
            get => mTimeLength.Minutes.ToString();
            set
            {
                if (int.TryParse(value, out int minutes))
                {
                    if (minutes != mTimeLength.Minutes)
                    {
                        IsChanged = true;
                        TimeLength = new TimeSpan(mTimeLength.Days, mTimeLength.Hours, minutes, 0);
                    }
                }
                else
                {
                    IsChanged = true;
                }
            }
        }

        public TimeSpan TimeLength
        {
            get => mTimeLength;
            set
            {                
                if (value != mTimeLength)
                {
                    // The validator checks the total, truncated to whole minutes. A rejected value
                    // is replaced by the minimum allowed length rather than kept.
                    var validationValue = WcfServiceParametersValidator.ValidateIssuedToolsPastDueTimeLength((int)value.TotalMinutes, out ValidationError validValue);
                    if (validationValue)
                    {
                        mTimeLength = value;
                    }
                    else
                    {
                        mTimeLength = new TimeSpan(0, 0, WcfServiceParametersValidator.MIN_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES, 0);
                    }
                    // The empty name raises PropertyChanged for every property, so the Days, Hours
                    // and Minutes fields reread a value that may have been replaced.
                    OnPropertyChanged("");
                }
            }
        }

        protected override void RefreshDisplay(WcfServiceParameters serviceParams)
        {
            //if was set in data base
            int timeLengthMinutes = serviceParams.IssuedToolsPastDueTimeLength ?? 0;
            // Null or 0 means disabled; the time is then shown as 1 minute, so the fields start
            // from a nonzero value.
            if (timeLengthMinutes == 0)
            {
                mEnabled = false;
                timeLengthMinutes = 1;
            }
            else
            {
                mEnabled = true;
            }
            mTimeLength = TimeSpan.FromMinutes(timeLengthMinutes);
        }


        protected override WcfServiceParameters GetUpdate()
        {
            WcfServiceParameters update = new WcfServiceParameters();
            if (Enabled)
            {
                // The cast drops any fractional minutes; the setters and RefreshDisplay build
                // whole-minute spans, so nothing is lost from them.
                update.IssuedToolsPastDueTimeLength = (int)TimeLength.TotalMinutes;
            }
            else
            {
                update.IssuedToolsPastDueTimeLength = 0;
            }
            return update;
        }
    }
}
