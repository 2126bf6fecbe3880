/*
 * Code-behind for a spinner control; it only loads its markup, a grid with a rotation transform
 * named SpinnerRotate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Eldenix.views {
    /// <summary>
    /// Interaction logic for CircularProgressBar.xaml
    /// </summary>
    public partial class CircularProgressBar : UserControl {

        public CircularProgressBar() {
            InitializeComponent();
        }
    }
}
