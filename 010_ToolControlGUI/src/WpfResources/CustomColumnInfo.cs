using System.Windows.Controls;
using System.Windows.Data;

namespace ToolControlGUI.WpfResources
{
    /// <summary>
    /// Describes one column of a grid whose columns are bound (DataGridColumnsBehavior); the
    /// column itself is built by ConstructColumn, a text column unless overridden.
    /// </summary>
    public class CustomColumnInfo
    {
        protected readonly BindingMode mBindingMode;

        public CustomColumnInfo(string header, string path, bool readOnly, BindingMode mode)
        {
            Header = header;
            BindingTarget = path;
            IsReadOnly = readOnly;
            mBindingMode = mode;
        }

        public string Header { get; }

        /// <summary>
        /// Path of the row property shown in the column.
        /// </summary>
        public string BindingTarget { get; }

        public bool IsReadOnly { get; }

        public virtual DataGridColumn ConstructColumn()
        {
            return new DataGridTextColumn
            {
                Header = Header,
                Binding = new Binding(BindingTarget) { Mode = mBindingMode },
                IsReadOnly = IsReadOnly
            };
        }
    }
}
