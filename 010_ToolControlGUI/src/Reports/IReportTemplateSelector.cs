/*
 * Chooses how a report item is shown. It finds the enclosing ReportsView in the visual tree and
 * returns EditTemplate while that view's ReportsVM has unsaved changes, otherwise LockedTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ToolControlGUI.Reports
{
	public class IReportTemplateSelector : DataTemplateSelector
	{
		public DataTemplate LockedTemplate { get; set; }
		public DataTemplate EditTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			ReportsView reportView = null;
			if (item != null)
				reportView = FindVisualParent<ReportsView>(container);
			return reportView?.DataContext is ReportsVM vm && vm.IsChanged ? EditTemplate : LockedTemplate; 
		}

		/// <summary>
		/// Climbs recursively through VisualTreeHelper.GetParent and returns the nearest ancestor
		/// of type T, or null once the root is passed.
		/// </summary>
		public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
		{
			DependencyObject parent = VisualTreeHelper.GetParent(child);

			if (parent == null)
				return null;

			if (parent is T typedParent)
				return typedParent;

			return FindVisualParent<T>(parent);
		}
	}
}
