/*
 * Holds a coupon's type, parsed case-insensitively into CouponType from its name, and its value
 * string.
 */
using System;

namespace Eldenix.payment.models {
    public class Coupon {
        public readonly CouponType type;
        public readonly string value;
        
        public Coupon(string _type, string _value) {
            type = (CouponType)Enum.Parse(typeof(CouponType), _type, true);
            value = _value;
        }
    }
}
