/*
 * Holds one account's opening and closing balance for a financial year, by account id and name,
 * with a nullable Status flag.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class tbl_OBCB
    {
        public int Id { get; set; }
        public string AccountID { get; set; }
        public string AccountName { get; set; }
        public string FinancialYear { get; set; }
        public decimal? OpeningBalance { get; set; }
        public decimal? ClosingBalance { get; set; }
        public bool? Status { get; set; }
    }
}
