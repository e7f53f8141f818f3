/*
 * Holds the fields of one donation receipt for transfer through the API. It carries the receipt
 * date and the amount in words as text, next to the nullable numeric amount.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Web.Http;
using System.Web.Http.Description;
using Application.Dal.DataModel;

namespace Application.Api.Controllers
{
    public class DonationViewModel
    {
        public int ID { get; set; }
        public int? ReceiptUniqueNo { get; set; }
        public string PaymentType { get; set; }
        public string DonorsName { get; set; }
        public decimal? ReceiptAmount { get; set; }
        public string ReceiptDate { get; set; }
        public string ReceiptAmountInWords { get; set; }


    }
}
