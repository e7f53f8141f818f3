/*
 * Holds one user record: an integer key marked [Key], first and last name, user name, email and
 * phone, an optional birth date and an optional role number.
 */
namespace Application.Dal.DataModel
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public partial class A_U_Management
    {
        [Key]
        public int UserID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public DateTime? DateofBirth { get; set; }
        public int? UserRole { get; set; }
    }
}
