/*
 * Links a Contranumber string to one file name and its FileBlobLink string.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class contrafolderdetail
    {
        public int Id { get; set; }
        public string Contranumber { get; set; }
        public string FileName { get; set; }
        public string FileBlobLink { get; set; }
    }
}
