using System;
using System.Windows;

using Eldenix.Connection;
using Eldenix.Utils;

namespace Eldenix.Views
{
    /// <summary>
    /// Логика взаимодействия для InitWindow.xaml
    /// </summary>
    public partial class InitWindow : BaseWindow
    {
		/// <summary>
		/// Set while offline, so auth data is requested again once the connection returns.
		/// </summary>
		private Boolean reload;
        public InitWindow()
        {
            this.InitializeComponent();
			// Subscribes to static events; OnClosed must unsubscribe or the closed window stays
			// referenced.
			App.taskbar.ProgInited();
			App.api.eAuthdata += api_eAuthdata;
			App.eInternet += checkInternet;
			checkInternet();
        }

		private void api_eAuthdata(String _username, String _pass)
		{
			// Setting DialogResult closes the dialog, which is why it has to be shown with
			// ShowDialog.
			this.DialogResult = true;
		}

		private void checkInternet()
		{
			if (App.gotInternet)
			{
                txt_blocker.Text = l.initialization;
				if (reload)
				{
					reload = false;
					App.api.rAuthdata();
				}
			}
			else
			{
			    txt_blocker.Text = l.wait_inet;
				reload = true;
			}
		}

        private void btn_exit_Click(object sender, RoutedEventArgs e)
        {
			this.DialogResult = false;
        }

		protected override void OnClosed(EventArgs e)
		{
			App.api.eAuthdata -= api_eAuthdata;
			App.eInternet -= checkInternet;
		}
    }
}
