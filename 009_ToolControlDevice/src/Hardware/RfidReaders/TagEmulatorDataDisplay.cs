/*
 * Wraps a ToolDisplay as a bindable row for a tag emulator list. It exposes the tool's tag, a
 * multi-line display name, whether the tool belongs to a kit, and two flags that raise change
 * notifications. IsAbsent starts from the tool's issued state, and the second constructor can also
 * mark the tool to be scanned when it is issued to a given employee.
 */
using Common;
using System;
using System.Text;
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlDevice.Hardware.RfidReaders
{
    public class TagEmulatorDataDisplay : NotifyPropertyChangedBase
    {
        public readonly ToolDisplay mToolData;
        private bool mIsAbsent;
        private bool mWillScanPortal;

        public bool IsAbsent
        {
            get => this.mIsAbsent;
            set
            {
                // Unlike WillScanPortal, this notifies even when the value has not changed.
                this.mIsAbsent = value;
                this.OnPropertyChanged(nameof(IsAbsent));
            }
        }

        public bool WillScanPortal
        {
            get => this.mWillScanPortal;
            set
            {
                if (this.mWillScanPortal == value)
                    return;
                this.mWillScanPortal = value;
                this.OnPropertyChanged(nameof(WillScanPortal));
            }
        }

        /// <summary>
        /// Null when the tool data or its tool info is missing.
        /// </summary>
        public string Tag => this.mToolData?.ToolInfo?.Tag;

        public bool IsInKit { get; }

        /// <summary>
        /// The lines are the name, then the issued description (only for issued tools), then the
        /// status (only when it is not empty), and finally the tag, which can be blank.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (this.mToolData == null)
                    return "no tool data";
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append(this.mToolData.DisplayName);
                if (this.mToolData.IsIssued)
                {
                    stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append(this.mToolData.IssuedToolDescriptionString);
                }
                if (!string.IsNullOrEmpty(this.mToolData.StatusDescriptionString))
                {
                    stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append(this.mToolData.StatusDescriptionString);
                }
                stringBuilder.Append(Environment.NewLine);
                stringBuilder.Append(this.Tag);
                return stringBuilder.ToString();
            }
        }

        public TagEmulatorDataDisplay(ToolDisplay toolData)
        {
            this.mToolData = toolData;
            // Sets the field directly, so no change notification is raised during construction;
            // without tool data the flag stays false.
            if (toolData != null)
                this.mIsAbsent = toolData.IsIssued;
            // Comparing with == true turns a null anywhere in the chain into false.
            this.IsInKit = toolData?.ToolInfo?.ParentToolID.HasValue == true;
        }

        public TagEmulatorDataDisplay(
          ToolDisplay toolData,
          int? currentEmployeeId,
          bool setWillScanIfIssued)
          : this(toolData)
        {
            // When the flag is off or there is no tool data, WillScanPortal stays false.
            if (!setWillScanIfIssued || toolData == null)
                return;
            // This goes through the setter, which skips the notification when the result matches
            // the default of false.
            this.WillScanPortal = toolData.IsIssuedForEmployee(currentEmployeeId);
        }
    }
}
