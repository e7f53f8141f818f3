/*
 * Same shape as paymentfolderdetail, keyed by a Recieptnumber string: file name, FileBlobLink,
 * optional creation time and raw bytes.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class recieptfolderdetail
    {
        public int Id { get; set; }
        public string Recieptnumber { get; set; }
        public string FileName { get; set; }
        public string FileBlobLink { get; set; }
        public DateTime? CreatedOn { get; set; }
        public byte[] ByteArray { get; set; }
    }
}
