/*
 * Holds one edit record for a voucher: number, type, ChangedAmt kept as a string, Ename, Ereason
 * and an optional creation time.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class tbl_RecPayEditDetails
    {
        public int Id { get; set; }
        public int? VoucherNumber { get; set; }
        public string VoucherType { get; set; }
        public string ChangedAmt { get; set; }
        public string Ename { get; set; }
        public string Ereason { get; set; }
        public DateTime? CreatedOn { get; set; }
    }
}
