/*
 * A WPF user control with no logic of its own; the constructor loads its XAML-defined content.
 */
namespace Eldenix.Views {
    
    
    /// <summary>
    /// CircularProgressBar
    /// </summary>
    public partial class CircularProgressBar : System.Windows.Controls.UserControl {
        
        public CircularProgressBar() {
            InitializeComponent();
        }
    }
}
