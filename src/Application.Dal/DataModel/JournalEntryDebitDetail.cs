/*
 * Debit counterpart of JournalEntryCreditDetail: number, a string date, the debited account's id
 * and name, nullable amount and balance, narration, voucher type and fy.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class JournalEntryDebitDetail
    {
        public int ID { get; set; }
        public int? JournalEntryNumber { get; set; }
        public string JournalEntryDate { get; set; }
        public string DebitByAccountId { get; set; }
        public string DebitByAccountName { get; set; }
        public decimal? DebitAmount { get; set; }
        public decimal? DebitAccountCurrentBalance { get; set; }
        public string Narration { get; set; }
        public string VoucherType { get; set; }
        public string fy { get; set; }
    }
}
