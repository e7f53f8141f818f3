/*
 * Four request shapes for bank reconciliation listings, each a from date, to date and bank ID as
 * strings; receipt and payment variants differ only in property names, so incoming field names
 * must match each class exactly.
 */
namespace BILLING.API.Modules.Accounts.Models
{
    public class reconcilreceipt
    {
        public string BankReconcilReceiptFDate { get; set; }
        public string BankReconcilReceiptTDate { get; set; }
        public string BankId { get; set; }
    }

    public class reconcilpayment
    {
        public string BankReconcilPaymentFDate { get; set; }
        public string BankReconcilPaymentTDate { get; set; }
        public string BankId { get; set; }
    }

    public class reconcilunreceipt
    {
        public string BankReconcilReceiptFDate { get; set; }
        public string BankReconcilReceiptTDate { get; set; }
        public string BankId { get; set; }
    }

    public class reconcilunpayment
    {
        public string BankReconcilPaymentFDate { get; set; }
        public string BankReconcilPaymentTDate { get; set; }
        public string BankId { get; set; }
    }
}
