/*
 * Holds the cash book closing date as request input, and a closing record that pairs that date
 * with a bank balance.
 */
namespace BILLING.API.Modules.Accounts.Models
{
    public class CashBookClosingViewModel
    {
        public string CashBookClosingDate { get; set; }
    }

    public class CashbookClosingData
    {
        public string CashBookClosingDate { get; set; }
        public decimal? CurrentBankBalance { get; set; }

    }
}
