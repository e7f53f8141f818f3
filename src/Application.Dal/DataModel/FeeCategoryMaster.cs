/*
 * Holds one fee category: an integer key marked [Key] and its name.
 */
namespace Application.Dal.DataModel
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public partial class FeeCategoryMaster
    {
        [Key]
        public int CategoryId { get; set; }
        public string CategoryName { get; set; }
    }
}
