/*
 * Holds one posting: transaction number, voucher type, a DebitORCredit string, account id, amount,
 * branch id and date, every field but ID able to hold null.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class tbl_AllReceiptsAndPayments
    {
        public int ID { get; set; }
        public int? TransactionNumber { get; set; }
        public string VoucherType { get; set; }
        public string DebitORCredit { get; set; }
        public string AccountId { get; set; }
        public decimal? Amount { get; set; }
        public int? BranchId { get; set; }
        public DateTime? TransDate { get; set; }
    }
}
