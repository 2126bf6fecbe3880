/*
 * Shows one coupon's effect as a single line of localized text, worded by the coupon's mode.
 */
using System.Windows.Controls;

using Eldenix.Utils;
using Eldenix.RPC.Models;

namespace Eldenix.RPC.Views {
	/// <summary>
	/// CouponView.xaml
	/// </summary>
	public partial class CouponView : BaseUserControl {

		private Coupon model;
		private int value;

		public CouponView(Coupon _model) {
			InitializeComponent();

			this.model = _model;
			// If the value does not parse, value stays 0, so a DAYS coupon shows "0" with the
			// plural-form unit word.
			int.TryParse(_model.value, out value);
		}

		protected override void Localize() {
			switch (model.mode) {
				case CouponMode.DAYS:
					text.Text = Lang.current.added_days + " " + Time.toDays(value);
					break;
				case CouponMode.BONUS:
					// The bonus text uses the raw string, not the parsed number.
					text.Text = Lang.current.added_lifetime + " " + model.value + " %";
					break;
			}
		}
	}
}
