/*
 * A ListBox that marks every RequestBringIntoView event from its items as handled while loaded, so
 * its ScrollViewer does not scroll to them, and whose measured width can only grow.
 */
using System.Windows;
using System.Windows.Controls;

namespace EmbeddedUI
{
	public class FeatureListBox : ListBox {
		RequestBringIntoViewEventHandler _checkBoxRequestBringIntoView;
		double maxWidth = 0;

		public FeatureListBox() {
			this.Loaded += FeatureListBox_Loaded;
			this.Unloaded += FeatureListBox_Unloaded;
		}

		private void FeatureListBox_Loaded(object sender, RoutedEventArgs e) {
			_checkBoxRequestBringIntoView = new RequestBringIntoViewEventHandler(CheckBox_RequestBringIntoView);
			this.AddHandler(FrameworkElement.RequestBringIntoViewEvent, _checkBoxRequestBringIntoView);
		}

		private void FeatureListBox_Unloaded(object sender, RoutedEventArgs e) {
			this.RemoveHandler(FrameworkElement.RequestBringIntoViewEvent, _checkBoxRequestBringIntoView);
		}


		private void CheckBox_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e) {
			e.Handled = true;
		}

		// no horizontal Scrollbar
		protected override Size MeasureOverride(Size constraint) {
			Size size = base.MeasureOverride(constraint);

			// maxWidth holds the widest width measured so far, and a narrower result is padded up
			// to it: measuring 300 and then 250 returns 300 both times.
			if (size.Width > maxWidth) {
				maxWidth = size.Width;
			} else if (size.Width < maxWidth) {
				size.Width = maxWidth;
			}

			return size;
		}
	}
}
