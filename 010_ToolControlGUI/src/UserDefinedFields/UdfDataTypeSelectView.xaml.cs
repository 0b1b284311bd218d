using System.Windows.Controls;

namespace ToolControlGUI.UserDefinedFields
{
    /// <summary>
    /// View of UdfDataTypeSelectVM: the data type of a new user-defined field.
    /// </summary>
    public partial class UdfDataTypeSelectView : UserControl
    {
        public UdfDataTypeSelectView()
        {
            InitializeComponent();
        }
    }
}
