using Eldenix.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Eldenix.Models;
using Eldenix.Utils;

namespace Eldenix.Views
{
    /// <summary>
    /// Логика взаимодействия для CountryView.xaml
    /// </summary>
    public partial class CountryView : BaseUserControl
    {
		private Int32 load;
		private dOblect onClick;
        /// <summary>
        /// Custom accessors forward handlers to onClick, which MouseDown calls with the country.
        /// </summary>
        public event dOblect eClick { add{onClick+=value;} remove { onClick -= value; } }

        public readonly Country model;

        public CountryView(Country _model)
        {
            this.InitializeComponent();
            this.model = _model;
			// An empty or null code marks the automatic entry, which has no load bar.
			if (_model.code == null || _model.code == "")
			{
				this.prg_load.Visibility = Visibility.Collapsed;
			}
            this.img_flag.Source = model.getFlag();
            this.text_name.Text = model.getName();
			updateLoad(0);
        }

		/// <summary>
		/// The bar ranges over 0 to 100, so larger values show as full.
		/// </summary>
		public void updateLoad(Int32 _load)
		{
			load = _load;
			this.prg_load.Value = load;
		}

        protected override void ApplyLang()
        {
            text_name.Text = model.getName();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
			if (onClick != null)
				onClick(model);
        }
    }
}
