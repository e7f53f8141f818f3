/*
 * Defines the cash book shapes: a request carrying the from and to dates as strings, and one row
 * type each for payments and receipts. The payment row also carries contra entry and journal entry
 * numbers and dates, and a credit amount and account name. The receipt row carries the matching
 * debit side. Most dates are held as strings, with sortdate and changedate as DateTime values
 * alongside them.
 */
using System;
using System.Web;

namespace BILLING.API.Modules.Accounts.Models
{
    public class CashBookData
    {
        /// <summary>
        /// Both dates arrive as plain strings, and the model does no parsing or range checking on
        /// them.
        /// </summary>
        public string CashbookFromDate { get; set; }
        public string CashbookToDate { get; set; }
    }
    public class CashbookPayment
    {
        public int ID { get; set; }
        public int? PaymentNumber { get; set; }
        public string DebitByAccountId { get; set; }
        public string DebitByAccountName { get; set; }
        /// <summary>
        /// Non-nullable here but nullable on the receipt row, so an unset payment sortdate reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime sortdate { get; set; }
        public decimal? DebitAmount { get; set; }
        public decimal? DebitAccountCurrentBalance { get; set; }
        public string PaymentDate { get; set; }
        public string ChequeNumber { get; set; }
        public string DDNumber { get; set; }
        public string RemittanceDate { get; set; }
        public string RealisationDate { get; set; }
        public string VoucherType { get; set; }
        public string Narration { get; set; }
        public string address { get; set; }
        public string areapin { get; set; }
        public string mobnum { get; set; }
        public string pannum { get; set; }
        public string adharnum { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        /// <summary>
        /// deductionamount is a string, not a decimal, so any arithmetic must parse it first.
        /// </summary>
        public string deductionamount { get; set; }
        public string CreditToAccountName { get; set; }
        public string Voucher { get; set; }
        public string VoucherName { get; set; }

        public string DebitHead { get; set; }
        public string CreditHead { get; set; }
        /// <summary>
        /// changedate is non-nullable, so it reads as DateTime.MinValue when not set.
        /// </summary>
        public DateTime changedate { get; set; }
        public decimal? CreditAmount { get; set; }
        /// <summary>
        /// Contra and journal numbers are nullable and their dates are strings, so a row without
        /// them leaves them null.
        /// </summary>
        public int? ContraEntryNumber { get; set; }
        public string ContraEntryDate { get; set; }
        public int? JournalEntryNumber { get; set; }
        public string JournalEntryDate { get; set; }
    }
    public class CashbookReceipt
    {
        public int ID { get; set; }
        public int? ReceiptNumber { get; set; }
        public string CreditToAccountId { get; set; }
        public string CreditToAccountName { get; set; }
        public decimal? CreditAmount { get; set; }
        public decimal? CreditAccountCurrentBalance { get; set; }
        public string ReceiptDate { get; set; }
        /// <summary>
        /// Nullable, unlike sortdate on the payment row.
        /// </summary>
        public DateTime? sortdate { get; set; }
        public string ChequeNumber { get; set; }
        public string DDNumber { get; set; }
        public string RemittanceDate { get; set; }
        public string RealisationDate { get; set; }
        public string VoucherType { get; set; }
        public string Narration { get; set; }
        public string address { get; set; }
        public string areapin { get; set; }
        public string mobnum { get; set; }
        public string pannum { get; set; }
        public string adharnum { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string deductionamount { get; set; }
        public string DebitByAccountName { get; set; }
        /// <summary>
        /// The receipt counterpart of Voucher and VoucherName on the payment row.
        /// </summary>
        public string Reciept { get; set; }
        public string RecieptName { get; set; }
        public string DebitHead { get; set; }
        public string CreditHead { get; set; }
        public DateTime changedate { get; set; }
        public decimal? DebitAmount { get; set; }
    }
}
