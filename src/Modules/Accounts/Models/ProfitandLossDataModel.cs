/*
 * Profit and loss report shape: each major head with its code and a list of minor heads, each
 * carrying nullable debit and credit balances.
 */
using System.Collections.Generic;

namespace BILLING.API.Modules.Accounts.Models
{
    public class ProfitandLossData
    {
        public string Code { get; set; }
        public string MajoHead { get; set; }
        public List<MinorheadPLList> MinorHeadList { get; set; }
    }

    public class MinorheadPLList
    {
        public string MinorHeadCode { get; set; }
        public string MinorHead { get; set; }
        public decimal? DebitBalance { get; set; }
        public decimal? CreditBalance { get; set; }
    }
}
