/*
 * Shows one coupon's effect as localized text, either a day count worded through Time.toDays or a
 * bonus percentage, and rebuilds that text whenever OnLocalized runs.
 */
using System;
using System.Windows.Controls;

using Eldenix.payment.models;
using Eldenix.payment.views;
using Eldenix.utils;
using Eldenix.views;

namespace Eldenix.payment.views
{
	public partial class CouponView : BaseUserControl
	{
		private Coupon coupon;

		public CouponView( Coupon _coupon )
		{
			InitializeComponent();

			coupon = _coupon;
		}

		protected override void OnLocalized()
		{
			switch ( coupon.type )
			{
				case CouponType.DAYS:
					Int32 days = 0;
					// If the value is not a valid integer, TryParse leaves days at 0, so the text
					// reads as zero days.
					Int32.TryParse( coupon.value, out days );
					textCouponDescription.Text = Lang.current.added_days + " " + Time.toDays( days );
					break;
				case CouponType.BONUS:
					textCouponDescription.Text = Lang.current.added_lifetime + " " + coupon.value + " %";
					break;
			}
		}
	}
}
