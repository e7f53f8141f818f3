/*
 * Request shape for a multi-line voucher: CreditDebitList holds the shared header fields plus
 * lists of credit and debit lines, each line naming an account, an amount, a balance and dates.
 * Lines carry their own ReceiptDate and VoucherType beside the header's ReceiptDate.
 */
using System.Collections.Generic;

namespace BILLING.API.Modules.Accounts.Models
{
    public class CreditList
    {
        public int? ReceiptNumber { get; set; }
        public string CreditToAccountId { get; set; }
        /// <summary>
        /// Amounts are nullable decimals, so a missing amount binds as null, not zero.
        /// </summary>
        public decimal? CreditAmount { get; set; }
        public decimal? CreditAccountCurrentBalance { get; set; }
        public string ReceiptDate { get; set; }
        public string RemittanceDate { get; set; }
        public string VoucherType { get; set; }
        /// <summary>
        /// Non-nullable, so a line sent without it binds as 0.
        /// </summary>
        public int IndexId { get; set; }
    }

    public class DebitList
    {
        public int? ReceiptNumber { get; set; }
        public string DebitByAccountId { get; set; }
        public decimal? DebitAmount { get; set; }
        public decimal? DebitAccountCurrentBalance { get; set; }
        public string ReceiptDate { get; set; }
        public string RemittanceDate { get; set; }
        public string VoucherType { get; set; }
        public int IndexId { get; set; }
    }

    public class CreditDebitList
    {
        public string ReceiptDate { get; set; }
        public List<CreditList> CreditList { get; set; }
        public List<DebitList> DebitList { get; set; }
        public string ChequeNumber { get; set; }
        public string DDNumber { get; set; }
        public string Narration { get; set; }
        /// <summary>
        /// Nullable, so an omitted branch binds as null rather than 0.
        /// </summary>
        public int? BranchId { get; set; }
        public string address { get; set; }
        public string areapin { get; set; }
        public string mobnum { get; set; }
        public string pannum { get; set; }
        public string adharnum { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string modeofpayment { get; set; }
        public string transactionId { get; set; }
        public string FileBlobLink { get; set; }
        public string FileName { get; set; }
    }
}
