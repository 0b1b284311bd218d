/*
 * Reusable grid control for tool rows: its dependency properties carry the collection view, the
 * selected tool, column filters, button text and commands, and a status-info flag from the host
 * into the XAML bindings. Holding a row for one second or double-clicking it runs
 * ItemShowDetailsCommand with the view's current item, and releasing the mouse before the second
 * passes cancels the hold.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Tools
{
    public partial class ToolGridDevice : UserControl
    {
        public static readonly DependencyProperty ToolsViewProperty = DependencyProperty.Register(nameof(ToolsView), typeof(System.ComponentModel.ICollectionView), typeof(ToolGridDevice), new UIPropertyMetadata(null));

        public System.ComponentModel.ICollectionView ToolsView
        {
            get => (System.ComponentModel.ICollectionView)GetValue(ToolsViewProperty);
            set => SetValue(ToolsViewProperty, value);
        }

        public static DependencyProperty SelectedToolProperty = DependencyProperty.Register(nameof(SelectedTool), typeof(object), typeof(ToolGridDevice), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object SelectedTool
        {
            get => GetValue(SelectedToolProperty);
            set => SetValue(SelectedToolProperty, value);
        }

        public static readonly DependencyProperty ItemShowDetailsCommandProperty = DependencyProperty.Register(nameof(ItemShowDetailsCommand), typeof(ICommand), typeof(ToolGridDevice), new UIPropertyMetadata(null));

        public ICommand ItemShowDetailsCommand
        {
            get => (ICommand)GetValue(ItemShowDetailsCommandProperty);
            set => SetValue(ItemShowDetailsCommandProperty, value);
        }

        public static readonly DependencyProperty FilteredColumnsProperty = DependencyProperty.Register(nameof(FilteredColumns), typeof(AbstractFilteredDataGridColumns), typeof(ToolGridDevice), new UIPropertyMetadata(null));

        /// <summary>
        /// The column filters of ToolsView, which the column headers show; null where the rows are not
        /// filtered by column.
        /// </summary>
        public AbstractFilteredDataGridColumns FilteredColumns
        {
            get => (AbstractFilteredDataGridColumns)GetValue(FilteredColumnsProperty);
            set => SetValue(FilteredColumnsProperty, value);
        }

        public static readonly DependencyProperty CustomButtonTextProperty = DependencyProperty.Register(nameof(CustomButtonText), typeof(string), typeof(ToolGridDevice), new UIPropertyMetadata(null));

        public string CustomButtonText
        {
            get => (string)GetValue(CustomButtonTextProperty);
            set => SetValue(CustomButtonTextProperty, value);
        }

        public static readonly DependencyProperty CustomButtonCommandProperty = DependencyProperty.Register(nameof(CustomButtonCommand), typeof(ICommand), typeof(ToolGridDevice), new UIPropertyMetadata(null));

        public ICommand CustomButtonCommand
        {
            get => (ICommand)GetValue(CustomButtonCommandProperty);
            set => SetValue(CustomButtonCommandProperty, value);
        }

        /// <summary>
        /// Defaults to true unless the host sets it.
        /// </summary>
        public static readonly DependencyProperty ShowStatusInfoProperty = DependencyProperty.Register(nameof(ShowStatusInfo), typeof(bool), typeof(ToolGridDevice), new UIPropertyMetadata(true));

        public bool ShowStatusInfo
        {
            get => (bool)GetValue(ShowStatusInfoProperty);
            set => SetValue(ShowStatusInfoProperty, value);
        }

        public static readonly DependencyProperty ConditionButtonCommandProperty = DependencyProperty.Register(nameof(ConditionButtonCommand), typeof(ICommand), typeof(ToolGridDevice), new UIPropertyMetadata(null));

        public ICommand ConditionButtonCommand
        {
            get => (ICommand)GetValue(ConditionButtonCommandProperty);
            set => SetValue(ConditionButtonCommandProperty, value);
        }

        /// <summary>
        /// Single timer shared by the press, release and elapsed handlers to detect a long press on
        /// a row.
        /// </summary>
        readonly DispatcherTimer mLongPressTimer = new DispatcherTimer();

        public ToolGridDevice()
        {
            InitializeComponent();

            (Content as FrameworkElement).DataContext = this;
        }

        void OnDataGridRowMouseDownPreview(object sender, MouseButtonEventArgs e)
        {
            // Stopping before restarting measures the full second from the latest press rather
            // than from an earlier one.
            mLongPressTimer.Stop();
            mLongPressTimer.Interval = new System.TimeSpan(0, 0, 1);
            // Removing before adding keeps exactly one Tick subscription, so repeated presses
            // cannot make one tick run the command several times.
            mLongPressTimer.Tick -= OnLongPressTimerElapsed;
            mLongPressTimer.Tick += OnLongPressTimerElapsed;
            mLongPressTimer.Start();
        }

        void OnDataGridMouseUpPreview(object sender, MouseButtonEventArgs e)
        {
            // Stopping the timer and detaching its handler cancels a press released before the
            // second has passed.
            mLongPressTimer.Stop();
            mLongPressTimer.Tick -= OnLongPressTimerElapsed;
        }

        void OnLongPressTimerElapsed(object sender, System.EventArgs e) { ExecuteItemDetailsCommand(); }

        /// <summary>
        /// Shared by the long-press and double-click paths; it stops the timer first because a
        /// DispatcherTimer otherwise ticks again every interval, which would rerun the command
        /// while the button stays down.
        /// </summary>
        void ExecuteItemDetailsCommand()
        {
            mLongPressTimer.Stop();
            mLongPressTimer.Tick -= OnLongPressTimerElapsed;

            // CanExecute is asked with a null parameter, and nothing happens when no command is
            // bound or it declines.
            if (ItemShowDetailsCommand != null && ItemShowDetailsCommand.CanExecute(null))
            {
                // Passes ToolsView.CurrentItem, not SelectedTool, so the row acted on is whatever
                // the view reports as current at tick or double-click time.
                ItemShowDetailsCommand.Execute(ToolsView.CurrentItem);
            }
        }

        void OnDataGridRowMouseDoubleClick(object sender, MouseButtonEventArgs e) { ExecuteItemDetailsCommand(); }
    }
}
