/*
 * Carries a sub-head code and name with nullable debit and credit amounts; it has no key.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class R_TrialBalance_Result
    {
        public string SubHeadCode { get; set; }
        public string SubHead { get; set; }
        public decimal? DebitAmount { get; set; }
        public decimal? CreditAmount { get; set; }
    }
}
