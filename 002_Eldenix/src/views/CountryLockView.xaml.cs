using System.Windows.Controls;

using Eldenix.Models;
using Eldenix.Utils;

namespace Eldenix.Views
{
    /// <summary>
    /// Логика взаимодействия для CountryLockView.xaml
    /// </summary>
    public partial class CountryLockView : BaseUserControl
    {
        public readonly Country model;

        public CountryLockView(Country _model)
        {
            this.InitializeComponent();
            this.model = _model;
            // Locked entries are disabled and only show flag, name and tooltip.
            this.brd_main.IsEnabled = false;
            this.img_flag.Source = model.getFlag();
            this.text_name.Text = model.getName();
        }

        protected override void ApplyLang()
        {
            text_name.Text = model.getName();
            // The tooltip is set only when ApplyLang runs; the constructor does not call it.
            this.ToolTip = l.country_locked;
        }
    }
}
