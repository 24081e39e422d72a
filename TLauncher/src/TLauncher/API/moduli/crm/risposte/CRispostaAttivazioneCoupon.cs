/*
 * Coupon activation reply with item, brand, card, pricing and licence period data, plus a refresh
 * token and a secret code. Every date is a plain string, while price, quantity, licence month
 * count and the invoice fields are integers. Unlike the other replies here, the property names use
 * camelCase, so any date handling needs parsing by the reader.
 */
namespace TLauncher.API.moduli.crm.risposte
{
    public class CRispostaAttivazioneCoupon
    {
        public string ItemDescription { get; set; }

        public string activationDate { get; set; }

        public string barcode { get; set; }

        public string brand { get; set; }

        public string cardType { get; set; }

        public string couponEnd { get; set; }

        public string creationDate { get; set; }

        public int invoiceProcessStatus { get; set; }

        public int invoiceType { get; set; }

        public string itemCode { get; set; }

        public string itemCodeExternal { get; set; }

        public string itemName { get; set; }

        public int itemPrice { get; set; }

        public int itemQuantity { get; set; }

        public string licenseEnd { get; set; }

        public int licenseMonths { get; set; }

        public string licenseStart { get; set; }

        public string productCode { get; set; }

        public string refreshToken { get; set; }

        public string saleDate { get; set; }

        public string secretCode { get; set; }
    }
}
