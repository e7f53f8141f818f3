/*
 * Holds one credit line of an entry: entry number and date, the credited account's id and name,
 * the amount and that account's balance, narration, voucher type, then lower-case party and
 * payment strings.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class ContraEntryCreditDetail
    {
        public int ID { get; set; }
        public int? ContraEntryNumber { get; set; }
        public DateTime? ContraEntryDate { get; set; }
        public string CreditToAccountId { get; set; }
        public string CreditToAccountName { get; set; }
        public decimal? CreditAmount { get; set; }
        public decimal? CreditAccountCurrentBalance { get; set; }
        public string Narration { get; set; }
        public string VoucherType { get; set; }
        /// <summary>
        /// The lower-case fields are free strings; nothing here checks their format.
        /// </summary>
        public string name { get; set; }
        public string adharnum { get; set; }
        public string pannum { get; set; }
        public string mobnum { get; set; }
        public string email { get; set; }
        public string areapin { get; set; }
        public string address { get; set; }
        public string modeofpayment { get; set; }
    }
}
