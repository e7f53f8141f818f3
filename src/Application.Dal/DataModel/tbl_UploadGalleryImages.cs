/*
 * Holds one gallery image's bloblink, image name and optional creation time.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class tbl_UploadGalleryImages
    {
        public int id { get; set; }
        public string bloblink { get; set; }
        public string imagename { get; set; }
        public DateTime? createdOn { get; set; }
    }
}
