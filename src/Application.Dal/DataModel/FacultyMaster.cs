/*
 * Holds one faculty profile: integer ID, name, contact number, optional birth date, email, and
 * experience, interests, languages, qualification and skills as free strings.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class FacultyMaster
    {
        public int ID { get; set; }
        public string FacultyName { get; set; }
        public string ContactNo { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string EmailId { get; set; }
        public string Experience { get; set; }
        public string Interests { get; set; }
        public string Languages { get; set; }
        public string Qualification { get; set; }
        public string Skills { get; set; }
    }
}
