/*
 * Holds an employee's basic details: integer ID, string ids and number, mobile number, optional
 * birth date, address, district and qualification.
 */
namespace Application.Dal.DataModel
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class Emp_BasicInformation_Details
    {
        public int ID { get; set; }
        public string EmpUniqueId { get; set; }
        public string EmpName { get; set; }
        public string EmployeeNumber { get; set; }
        public string MobileNumber { get; set; }
        public DateTime? DateofBirth { get; set; }
        public string Address { get; set; }
        public string District { get; set; }
        public string Qualification { get; set; }
        /// <summary>
        /// [NotMapped] keeps bloblink out of the database mapping, so it is neither saved nor
        /// loaded and stays null unless code sets it.
        /// </summary>
        [NotMapped]
        public string bloblink { get; set; }
    }
}
