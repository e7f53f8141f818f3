/*
 * Holds a closing date, kept as a string, with an optional bank balance.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class CashBookClosing
    {
        public int ID { get; set; }
        public string CashBookClosingDate { get; set; }
        public decimal? CurrentBankBalance { get; set; }
    }
}
