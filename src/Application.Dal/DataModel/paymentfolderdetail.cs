/*
 * Links a Paymentnumber to one file, kept both as a FileBlobLink string and as raw bytes, with an
 * optional creation time.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class paymentfolderdetail
    {
        public int Id { get; set; }
        public string Paymentnumber { get; set; }
        public string FileName { get; set; }
        public string FileBlobLink { get; set; }
        public DateTime? CreatedOn { get; set; }
        public byte[] ByteArray { get; set; }
    }
}
