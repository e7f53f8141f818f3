/*
 * Holds one debit line with the same shape as ContraEntryCreditDetail: entry number and date, the
 * debited account's id and name, amount and balance, narration, voucher type and the lower-case
 * party and payment strings.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class ContraEntryDebitDetail
    {
        public int ID { get; set; }
        public int? ContraEntryNumber { get; set; }
        public DateTime? ContraEntryDate { get; set; }
        public string DebitByAccountId { get; set; }
        public string DebitByAccountName { get; set; }
        public decimal? DebitAmount { get; set; }
        public decimal? DebitAccountCurrentBalance { get; set; }
        public string Narration { get; set; }
        public string VoucherType { get; set; }
        public string name { get; set; }
        public string adharnum { get; set; }
        public string pannum { get; set; }
        public string mobnum { get; set; }
        public string email { get; set; }
        public string areapin { get; set; }
        public string address { get; set; }
        public string modeofpayment { get; set; }
        /// <summary>
        /// payingfor has no counterpart in ContraEntryCreditDetail.
        /// </summary>
        public string payingfor { get; set; }
    }
}
