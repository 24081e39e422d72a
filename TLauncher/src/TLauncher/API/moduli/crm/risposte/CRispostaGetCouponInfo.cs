/*
 * Pairs a coupon with its reseller in one coupon info reply.
 */
namespace TLauncher.API.moduli.crm.risposte;

public class CRispostaGetCouponInfo
{
	public CCoupon Coupon { get; set; }

	public CReseller Reseller { get; set; }
}
