/*
 * Holds one credit line of a journal entry: number, a date kept as a string rather than DateTime,
 * the credited account's id and name, nullable amount and balance, narration, voucher type and fy.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class JournalEntryCreditDetail
    {
        public int ID { get; set; }
        public int? JournalEntryNumber { get; set; }
        public string JournalEntryDate { get; set; }
        public string CreditToAccountId { get; set; }
        public string CreditToAccountName { get; set; }
        public decimal? CreditAmount { get; set; }
        public decimal? CreditAccountCurrentBalance { get; set; }
        public string Narration { get; set; }
        public string VoucherType { get; set; }
        public string fy { get; set; }
    }
}
