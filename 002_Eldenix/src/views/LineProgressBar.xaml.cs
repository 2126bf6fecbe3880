/*
 * Shows five static black dots, one per 100-unit column; the constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Eldenix.views {
	/// <summary>
	/// Interaction logic for LineProgressBar.xaml
	/// </summary>
	public partial class LineProgressBar : UserControl {

		public LineProgressBar () {
			InitializeComponent();
		}

	}
}
