/*
 * Holds one minor group: code, name, a ParentId string, financial year, opening, credit and debit
 * balances as nullable decimals, and a nullable Flag.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class MinorGroupMaster
    {
        public int ID { get; set; }
        public string MinorGroupCode { get; set; }
        public string MinorGroup { get; set; }
        public string ParentId { get; set; }
        public string FinancialYear { get; set; }
        public decimal? OpeningBalance { get; set; }
        public decimal? CreditBalance { get; set; }
        public decimal? DebitBalance { get; set; }
        public bool? Flag { get; set; }
    }
}
