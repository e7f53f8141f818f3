/*
 * Holds one sub-head: its code and name, minor and major head codes, separate credit and debit
 * opening and current balances as nullable decimals, and a nullable Flag.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class SubHeadMaster
    {
        public int ID { get; set; }
        public string SubHeadCode { get; set; }
        public string SubHead { get; set; }
        public string MinorHeadCode { get; set; }
        public string MajorHeadCode { get; set; }
        public decimal? CrOpeningBalance { get; set; }
        public decimal? DrOpeningBalance { get; set; }
        public decimal? CreditBalance { get; set; }
        public decimal? DebitBalance { get; set; }
        public bool? Flag { get; set; }
    }
}
