/*
 * Holds a nullable fee amount for one Standed value and an optional category id.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class FeeMaster
    {
        public int Id { get; set; }
        public string Standed { get; set; }
        public int? CategoryId { get; set; }
        public decimal? Amount { get; set; }
    }
}
