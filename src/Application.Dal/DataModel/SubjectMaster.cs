/*
 * Holds one subject name string under an integer Id.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class SubjectMaster
    {
        public int Id { get; set; }
        public string Subject { get; set; }
    }
}
