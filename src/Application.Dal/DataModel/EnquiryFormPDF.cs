/*
 * Holds an integer Id, an EQFormNum string and the PDF's raw bytes.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class EnquiryFormPDF
    {
        public int Id { get; set; }
        public string EQFormNum { get; set; }
        public byte[] EFPdf { get; set; }
    }
}
