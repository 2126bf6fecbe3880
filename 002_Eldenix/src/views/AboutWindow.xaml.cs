/*
 * Backs the about window. ApplyLang fills the title, the version line and the close button from
 * the language strings. Clicking the link text opens the site through App.gotoSite, and the close
 * button closes the window.
 */
using Eldenix.Utils;
using System.Windows;
using System.Windows.Input;

namespace Eldenix.Views
{
  public partial class AboutWindow : BaseWindow
  {
    public AboutWindow()
    {
      InitializeComponent();

      text_link.Text = "http://www.eldenix.net";
    }

    private void btn_close_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    protected override void ApplyLang()
    {
      Title = App.lang.techsupport;
      text_ver.Text = l.version + " " + App.VerName;
      btn_close.Content = l.close;
    }

    private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
    {
      App.gotoSite();
    }
  }
}
