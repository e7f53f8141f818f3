/*
 * Links a FacultyID string to a document stored as raw bytes.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class FacultyImage
    {
        public int ID { get; set; }
        public string FacultyID { get; set; }
        public byte[] Documents { get; set; }
    }
}
