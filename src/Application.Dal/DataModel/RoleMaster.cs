/*
 * Holds one role: an integer key marked [Key] and the role's name.
 */
namespace Application.Dal.DataModel
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public partial class RoleMaster
    {
        [Key]
        public int RoleID { get; set; }
        public string RoleName { get; set; }
    }
}
