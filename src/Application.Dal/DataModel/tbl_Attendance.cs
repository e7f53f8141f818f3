/*
 * Holds one attendance entry: a Sid string, a Standard and an optional date.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class tbl_Attendance
    {
        public int Id { get; set; }
        public string Sid { get; set; }
        public string Standard { get; set; }
        public DateTime? date { get; set; }
    }
}
