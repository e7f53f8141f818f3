/*
 * Shapes balance sheet data as a two-level tree. Each major head carries a list of minor heads,
 * and each minor head has nullable debit, credit and cash amounts.
 */
using System.Collections.Generic;

namespace BILLING.API.Modules.Accounts.Models
{
    public class BalanceSheetData
    {
        public string Code { get; set; }
        public string MajoHead { get; set; }
        /// <summary>
        /// Not initialized, so this stays null until assigned.
        /// </summary>
        public List<MinorheadList> MinorHeadList { get; set; }
    }

    public class MinorheadList
    {
        public string MinorHeadCode { get; set; }
        public string MinorHead { get; set; }
        public decimal? DebitBalance { get; set; }
        public decimal? CreditBalance { get; set; }
        public decimal? CashOB { get; set; }
    }
}
