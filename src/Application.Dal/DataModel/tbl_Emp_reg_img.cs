/*
 * Links an empId string to a bloblink string under an integer Id.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class tbl_Emp_reg_img
    {
        public int Id { get; set; }
        public string empId { get; set; }
        public string bloblink { get; set; }
    }
}
