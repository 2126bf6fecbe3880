/*
 * Lists the coupon kinds DAYS, BONUS, FPB and NPB, which take the values 0 to 3 in declared order.
 */
namespace Eldenix.payment.models
{
    public enum CouponType
    {
        DAYS, BONUS, FPB, NPB
    }
}
