using System;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace GuiShared.ViewModels
{
    /// <summary>
    /// A selectable button over a screen object. The view passes the display itself as the command
    /// parameter.
    /// </summary>
    public class ScreenObjectSelectorDisplay : NotifyPropertyChangedBase, IScreenObject, IMenuButtonProvider
    {
        private bool mIsVisible = true;
        private bool mIsEnabled = true;
        private bool mIsSelected;

        /// <summary>
        /// A plain text button running the action when pressed.
        /// </summary>
        public ScreenObjectSelectorDisplay(string displayText, Action selectAction, IDisplayManagerBase mInfo, System.Drawing.Color? textColor = null,
            bool isPartOfDialog = false, bool isEnabled = true)
            : this(new NameId(-1, displayText), mInfo.CommandFactory.Create(x => selectAction?.Invoke(), ConditionLocations.ScreenObjectSelectorDisplay_SelectCommand),
                  null, true)
        {
            IsPartOfDialog = isPartOfDialog;
            IsEnabled = isEnabled;
            if (textColor.HasValue)
            {
                var c = textColor.Value;
                TextBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B));
            }
        }

        /// <summary>
        /// A button over a screen object; the action receives the screen object.
        /// </summary>
        public ScreenObjectSelectorDisplay(IScreenObject screenObject, Action<IScreenObject> selectAction, IDisplayManagerBase mInfo, Brush background = null,
            string fontColorHexCode = null)
            : this(screenObject, mInfo.CommandFactory.Create(x => selectAction?.Invoke(screenObject), ConditionLocations.ScreenObjectSelectorDisplay_SelectCommand),
                  background, true)
        {
            FontColorHexCode = fontColorHexCode;
            if (!string.IsNullOrEmpty(fontColorHexCode))
            {
                TextBrush = (Brush)new BrushConverter().ConvertFromString(fontColorHexCode);
            }
        }

        /// <summary>
        /// A button over a screen object running the given command.
        /// </summary>
        public ScreenObjectSelectorDisplay(IScreenObject screenObject, ICommand selectCommand, Brush background = null, bool isVisible = true,
            string groupName = null, string toolTip = null)
        {
            ScreenObject = screenObject;
            SelectCommand = selectCommand;
            Background = background;
            mIsVisible = isVisible;
            GroupName = groupName;
            ToolTip = toolTip;
        }

        public IScreenObject ScreenObject { get; }
        public ICommand SelectCommand { get; }

        public int Id => ScreenObject?.Id ?? -1;
        public string DisplayName => ScreenObject?.DisplayName;
        public string ShortDisplayName => DisplayName;

        public Brush Background { get; }
        public Brush TextBrush { get; }
        public string FontColorHexCode { get; }
        public string GroupName { get; }
        public string ToolTip { get; }
        public bool IsPartOfDialog { get; }

        public bool IsVisible
        {
            get => mIsVisible;
            set
            {
                mIsVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public bool IsEnabled
        {
            get => mIsEnabled;
            set
            {
                mIsEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                mIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public override string ToString() => DisplayName;
    }
}
