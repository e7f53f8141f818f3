/*
 * Holds one subhead row for profit and loss additions: its code, name, and nullable opening, debit
 * and addition amounts.
 */
using System.Web;

namespace BILLING.API.Modules.Accounts.Models
{
    public class AdditionsforProfitLoss
    {
        public string SubHeadCode { get; set; }
        public string SubHead { get; set; }
        public decimal? OpeningBalance { get; set; }
        public decimal? DebitBalance { get; set; }
        public decimal? Additions { get; set; }
    }
}
