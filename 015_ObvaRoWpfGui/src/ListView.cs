/*
 * A list view that raises ItemActivate when an item is double-clicked, passing the data item as
 * sender with null args. A double-click outside any item raises nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ObvaRo.WpfGui
{
	public class ListView : System.Windows.Controls.ListView
	{
		public ListView() {
			MouseDoubleClick += ListView_MouseDoubleClick;
		}

		private object FindItem(System.Windows.Point where) {
			var element = (UIElement)InputHitTest(where);

			// Walks up from the hit element to the list itself; ItemFromContainer gives UnsetValue
			// for elements that are not item containers.
			while ((element != this)) {
				var item = ItemContainerGenerator.ItemFromContainer(element);
				if (!item.Equals(DependencyProperty.UnsetValue))
					return item;
				element = (UIElement)VisualTreeHelper.GetParent(element);
			}

			return null;
		}

		private void ListView_MouseDoubleClick(System.Object sender, MouseButtonEventArgs e) {
			var obj = FindItem(e.GetPosition(this));
			if (obj != null)
				ItemActivate?.Invoke(obj, null);
		}

		public event System.EventHandler ItemActivate;
	}
}
