/*
 * A clickable tile labelled with the activate-coupon text; any mouse press on its border raises
 * eClick with a null argument.
 */
using Eldenix.Utils;
using Eldenix.Models;
using System.Windows;
using System.Windows.Input;

namespace Eldenix.Views
{
  public partial class DurationCoupon : BaseUserControl
  {
    public event dOblect eClick;

    public DurationCoupon()
    {
      InitializeComponent();
    }

    protected override void ApplyLang()
    {
      text_value.Text = l.activate_coupon;
    }

    private void Border_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (eClick != null)
        eClick(null);
    }
  }
}
