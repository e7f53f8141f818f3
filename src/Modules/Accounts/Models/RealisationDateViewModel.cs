/*
 * Inputs for setting the realisation date on a receipt or payment, located by its number; the date
 * stays text.
 */
namespace BILLING.API.Modules.Accounts.Models
{
    public class UpdateReceiptDataViewModel
    {
        public int ReceiptNumber { get; set; }
        public string RealisationDate { get; set; }
    }

    public class UpdatePaymentDataViewModel
    {
        public int PaymentNumber { get; set; }
        public string RealisationDate { get; set; }
    }
}
