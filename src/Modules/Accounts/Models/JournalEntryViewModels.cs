/*
 * Models a journal entry posting as separate lists of credit lines and debit lines, plus a shared
 * narration and branch id. The credit and debit line types mirror each other. Each has an entry
 * number, account id, amount, current balance, dates, voucher type and index.
 */
using System.Collections.Generic;
using System.Web;

namespace BILLING.API.Modules.Accounts.Models
{
    public class JournalEntryCreditList
    {
        public int? JournalEntryNumber { get; set; }
        public string CreditToAccountId { get; set; }
        public decimal? CreditAmount { get; set; }
        public decimal? CreditAccountCurrentBalance { get; set; }
        public string JournalEntryDate { get; set; }
        public string RemittanceDate { get; set; }
        public string VoucherType { get; set; }
        /// <summary>
        /// IndexId is a non-nullable int, so a line that omits it reads as zero.
        /// </summary>
        public int IndexId { get; set; }
    }

    public class JournalEntryDebitList
    {
        public int? JournalEntryNumber { get; set; }
        public string DebitByAccountId { get; set; }
        public decimal? DebitAmount { get; set; }
        public decimal? DebitAccountCurrentBalance { get; set; }
        public string JournalEntryDate { get; set; }
        public string RemittanceDate { get; set; }
        public string VoucherType { get; set; }
        public int IndexId { get; set; }
    }

    public class JournalEntryCreditDebitList
    {
        /// <summary>
        /// Neither list is initialized, so either is null until assigned.
        /// </summary>
        public List<JournalEntryCreditList> JournalEntryCreditList { get; set; }
        public List<JournalEntryDebitList> JournalEntryDebitList { get; set; }
        public string Narration { get; set; }
        public int? BranchId { get; set; }
    }
}
