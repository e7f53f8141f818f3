/*
 * Holds one uploaded file: an integer key marked [Key], its file name and its raw bytes.
 */
namespace Application.Dal.DataModel
{
    using System;
    using System.ComponentModel.DataAnnotations;

    public partial class DocumentUpload
    {
        [Key]
        public int DocumentID { get; set; }
        public string FileName { get; set; }
        public byte[] image { get; set; }
    }
}
