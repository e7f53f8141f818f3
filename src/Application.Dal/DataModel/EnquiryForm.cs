/*
 * Holds one form record: an integer key marked [Key] and a SLNum string.
 */
namespace Application.Dal.DataModel
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public partial class EnquiryForm
    {
        [Key]
        public int EFId { get; set; }
        public string SLNum { get; set; }
    }
}
