/*
 * Pairs a major group code with its name under an integer ID.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class MajorGroupMaster
    {
        public int ID { get; set; }
        public string MajorGroupCode { get; set; }
        public string MajorGroup { get; set; }
    }
}
