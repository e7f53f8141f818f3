using System.Collections.Generic;

namespace BILLING.API.Modules.Accounts.Models
{
    public class TrialBalanceData
    {
        public string Code { get; set; }
        public string MajoHead { get; set; }
        public List<MinorheadListDataTB> MinorHeadList { get; set; } = new List<MinorheadListDataTB>();
        public decimal? CrMajorTotal { get; set; }
        public decimal? DrMajorTotal { get; set; }
    }
    public class MinorheadListDataTB
    {
        public List<SubheadListDataTB> SubHeadList { get; set; } = new List<SubheadListDataTB>();
        public string Name { get; set; }
        public string MinorHeadCode { get; set; }
        public string MinorHead { get; set; }
        public decimal? CrMinorTotal { get; set; }
        public decimal? DrMinorTotal { get; set; }
        public decimal? recMinorTotal { get; internal set; }
        public decimal? payMinorTotal { get; internal set; }
    }

    public class SubheadListDataTB
    {
        public string Name { get; set; }
        public string SubHeadCode { get; set; }
        public string SubHead { get; set; }
        public decimal? OpeningBalance { get; set; }
        public decimal? DebitBalance { get; set; }
        public decimal? CreditBalance { get; set; }
        public decimal? RecTotal { get; set; }
        public decimal? PayTotal { get; set; }
        public decimal? CrOpeningBalance { get; internal set; }
        public decimal? DrOpeningBalance { get; internal set; }
        public decimal? cashContraTotal { get; internal set; }
    }
}
