/*
 * Records one transaction id string under an integer Id.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class OnlineDonation
    {
        public int Id { get; set; }
        public string TransactionId { get; set; }
    }
}
