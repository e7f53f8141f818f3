/*
 * Holds one user's stored biometric data: integer ID, string user id and name, two templates as
 * strings, a shift and an optional update time.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class Biometric
    {
        public int ID { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string TemplateOne { get; set; }
        public string TemplateTwo { get; set; }
        public string Shift { get; set; }
        public DateTime? LastUpdate { get; set; }
    }
}
