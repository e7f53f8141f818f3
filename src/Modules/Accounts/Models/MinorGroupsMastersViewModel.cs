/*
 * Mirrors a minor group master row: its code, name, parent id, and opening, current, credit and
 * debit balances. It also carries the branch and financial year, plus user and client details such
 * as browser and ip address.
 */
using System.Web;

namespace BILLING.API.Modules.Accounts.Models
{
    public class MinorGroupsMasters
    {
        /// <summary>
        /// ID and UserId are non-nullable ints and read as zero when unset, while BranchId is
        /// nullable.
        /// </summary>
        public int ID { get; set; }
        public string MinorGroupCode { get; set; }
        public string MinorGroup { get; set; }
        public string ParentId { get; set; }
        public decimal? OpeningBalance { get; set; }
        public decimal? CurrentBalance { get; set; }
        public decimal? CreditBalance { get; set; }
        public decimal? DebitBalance { get; set; }
        public int? BranchId { get; set; }
        public string ParentIdTookFromTBL { get; set; }
        public string FinancialYear { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string TransactionType { get; set; }
        public string browser { get; set; }
        public string ipaddress { get; set; }
        public string dnsip { get; set; }
        public string transaction { get; set; }
    }
}
