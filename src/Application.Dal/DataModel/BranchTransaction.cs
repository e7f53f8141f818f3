/*
 * Holds credit and debit balances for one sub-group code, branch and financial year; the branch id
 * and both balances may be null.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class BranchTransaction
    {
        public int ID { get; set; }
        public string SubGroupCode { get; set; }
        public int? BranchId { get; set; }
        public string FinancialYear { get; set; }
        public decimal? CreditBalance { get; set; }
        public decimal? DebitBalance { get; set; }
    }
}
