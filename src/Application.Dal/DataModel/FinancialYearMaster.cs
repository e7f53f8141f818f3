/*
 * Holds one financial year label as a string with its integer Id.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class FinancialYearMaster
    {
        public int Id { get; set; }
        public string FinancialYear { get; set; }
    }
}
