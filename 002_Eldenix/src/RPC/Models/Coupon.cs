/*
 * Holds a coupon's mode, parsed case-insensitively into CouponMode from text, and its string
 * value.
 */
using System;

namespace Eldenix.RPC.Models
{
	public class Coupon
	{
		public readonly CouponMode mode;

		public readonly string value;

		public Coupon(string _mode, string _value)
		{
			this.mode = (CouponMode)Enum.Parse(typeof(CouponMode), _mode, true);
			this.value = _value;
		}
	}
}
