using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ToolControlGUI.Shared
{
    public partial class DataGridColumnHeaderFilterView : UserControl
    {
        public DataGridColumnHeaderFilterView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A change of the filter text runs the box's filter command as Return does, with the text
        /// just typed; the view model waits for the typing to pause before it filters.
        /// </summary>
        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            BindingOperations.GetMultiBindingExpression(FilterTextChange, InputBinding.CommandParameterProperty)?.UpdateTarget();
            if (FilterTextChange.Command?.CanExecute(FilterTextChange.CommandParameter) == true)
            {
                FilterTextChange.Command.Execute(FilterTextChange.CommandParameter);
            }
        }
    }
}
