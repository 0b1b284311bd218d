/*
 * Attached behavior that mirrors an ObservableCollectionRange of CustomColumnInfo into a
 * DataGrid's Columns, building each column through ConstructColumn. Setting the property rebuilds
 * the columns and subscribes to the collection, and later collection changes are replayed on the
 * grid by OnCollectionChanged. The handler is stored on the grid in a private attached property so
 * the next assignment can unsubscribe it from the previous collection.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.WpfResources
{
    public class DataGridColumnsBehavior
    {
        public static readonly DependencyProperty BindableColumnsProperty = DependencyProperty.RegisterAttached("BindableColumns", typeof(ToolControlOperations.ObservableCollectionRange<CustomColumnInfo>), typeof(DataGridColumnsBehavior), new UIPropertyMetadata(null, BindableColumnsPropertyChanged));

        /// <summary>
        /// Holds the per-grid closure subscribed to the current collection. It is the only
        /// reference through which the old subscription can be removed.
        /// </summary>
        private static readonly DependencyProperty ColumnsHandlerProperty = DependencyProperty.RegisterAttached("ColumnsHandler", typeof(NotifyCollectionChangedEventHandler), typeof(DataGridColumnsBehavior), new PropertyMetadata(null));

        private static void BindableColumnsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            DataGrid dataGrid = source as DataGrid;
            // Only a DataGrid can host this property; assigning it to anything else throws.
            if (dataGrid == null) throw new Exception("Source must be datagrid");

            ToolControlOperations.ObservableCollectionRange<CustomColumnInfo> oldList = e.OldValue as ToolControlOperations.ObservableCollectionRange<CustomColumnInfo>;
            NotifyCollectionChangedEventHandler oldHandler = dataGrid.GetValue(ColumnsHandlerProperty) as NotifyCollectionChangedEventHandler;
            // Detaching first stops the old collection from adding or removing columns on this
            // grid after the binding has moved to a new collection.
            if (oldList != null && oldHandler != null) oldList.CollectionChanged -= oldHandler;
            dataGrid.ClearValue(ColumnsHandlerProperty);
            dataGrid.Columns.Clear();

            ToolControlOperations.ObservableCollectionRange<CustomColumnInfo> list = e.NewValue as ToolControlOperations.ObservableCollectionRange<CustomColumnInfo>;
            // Assigning null leaves the grid with no columns and no subscription.
            if (list == null) return;

            foreach (CustomColumnInfo info in list)
            {
                dataGrid.Columns.Add(info.ConstructColumn());
            }

            // The lambda captures dataGrid because the collection's event supplies only the
            // collection as sender.
            NotifyCollectionChangedEventHandler handler = (sender, e2) => OnCollectionChanged(sender, e2, dataGrid);
            dataGrid.SetValue(ColumnsHandlerProperty, handler);
            list.CollectionChanged += handler;
        }

        private static void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e, DataGrid dataGrid)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                dataGrid.Columns.Clear();

                // A Reset clears every column, and columns are rebuilt only when the event carries
                // new items.
                if (e.NewItems != null)
                {
                    foreach (CustomColumnInfo info in e.NewItems)
                    {
                        dataGrid.Columns.Add(info.ConstructColumn());
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (CustomColumnInfo info in e.NewItems)
                {
                    dataGrid.Columns.Add(info.ConstructColumn());
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Move)
            {
                dataGrid.Columns.Move(e.OldStartingIndex, e.NewStartingIndex);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach(CustomColumnInfo info in e.OldItems)
                {
                    // Columns are matched by header text, not by position. A column whose Header
                    // is not a string never matches, and with duplicate headers only the first
                    // match is removed for each old item.
                    DataGridColumn column = dataGrid.Columns.FirstOrDefault(dgc => (dgc.Header as string) == info.Header);
                    if (column != null) dataGrid.Columns.Remove(column);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Only the first new item is used, and it is written at NewStartingIndex.
                dataGrid.Columns[e.NewStartingIndex] = (e.NewItems[0] as CustomColumnInfo).ConstructColumn();
            }
        }

        public static void SetBindableColumns(DependencyObject element, ToolControlOperations.ObservableCollectionRange<CustomColumnInfo> value)
        {
            element.SetValue(BindableColumnsProperty, value);
        }
        public static ToolControlOperations.ObservableCollectionRange<CustomColumnInfo> GetBindableColumns(DependencyObject element)
        {
            return (ToolControlOperations.ObservableCollectionRange<CustomColumnInfo>)element.GetValue(BindableColumnsProperty);
        }
    }
}
