/*
 * Holds one ledger row: the date, counter accounts, voucher type, debit and credit amounts,
 * narration, party contact details, receipt number and head id.
 */
using System;

namespace BILLING.API.Modules.Accounts.Models
{
    public class LedgerList
    {
        public DateTime? Date { get; set; }
        public string DrCrAccount { get; set; }
        public string DrdebAccount { get; set; }
        public string VoucherType { get; set; }
        public decimal? DebitAmount { get; set; }
        public decimal? CreditAmount { get; set; }
        public string Narration { get; set; }
        public string Name { get; set; }
        public string Aadhar { get; set; }
        public string Pan { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string Pincode { get; set; }
        public int? ReceiptNumber { get; set; }
        public string headId { get; set; }
        /// <summary>
        /// These three balances have internal setters, so only code in this assembly can assign
        /// them. Every other property here is publicly settable.
        /// </summary>
        public decimal? OpeningBalance { get; internal set; }
        public decimal? CreditBalance { get; internal set; }
        public decimal? DebitBalance { get; internal set; }
    }
}
