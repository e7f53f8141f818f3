/*
 * Holds one employee's attendance for a day: an integer Id, employee id and name, an optional
 * punch date, and the punch and duration values as strings.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class AttendanceMst
    {
        public int Id { get; set; }
        public string EmpId { get; set; }
        public string EmpName { get; set; }
        public DateTime? PunchDate { get; set; }
        /// <summary>
        /// These times and totals are plain strings; nothing here parses them or checks their
        /// format.
        /// </summary>
        public string FirstIn { get; set; }
        public string EarlyIn { get; set; }
        public string LateIn { get; set; }
        public string BreakOut { get; set; }
        public string BreakIn { get; set; }
        public string TotalBreak { get; set; }
        public string ExtraBreak { get; set; }
        public string LastOut { get; set; }
        public string EarlyOut { get; set; }
        public string LateOut { get; set; }
        public string GrossHours { get; set; }
    }
}
