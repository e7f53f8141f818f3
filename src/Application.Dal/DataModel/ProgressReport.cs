/*
 * Holds one monthly report row for a SID and Standard, with a Month string and seven numbered
 * slots in each of five property groups: Subject1 to Subject7 are nullable integers, while the
 * GradeToDate, Behavior, AssignmentsCompletedThisMonth and AcademicTrend groups are strings.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class ProgressReport
    {
        public int Id { get; set; }
        public string SID { get; set; }
        public string Month { get; set; }
        public string Standard { get; set; }
        /// <summary>
        /// Nothing but the digit groups the slots: slot 3, for example, means Subject3,
        /// GradeToDate3, Behavior3, AssignmentsCompletedThisMonth3 and AcademicTrend3, so adding an
        /// eighth slot takes five new properties.
        /// </summary>
        public int? Subject1 { get; set; }
        public int? Subject2 { get; set; }
        public int? Subject3 { get; set; }
        public int? Subject4 { get; set; }
        public int? Subject5 { get; set; }
        public int? Subject6 { get; set; }
        public int? Subject7 { get; set; }
        /// <summary>
        /// The grade, behavior, assignment and trend values are free strings, so nothing here
        /// limits them to a scale or checks their format.
        /// </summary>
        public string GradeToDate1 { get; set; }
        public string GradeToDate2 { get; set; }
        public string GradeToDate3 { get; set; }
        public string GradeToDate4 { get; set; }
        public string GradeToDate5 { get; set; }
        public string GradeToDate6 { get; set; }
        public string GradeToDate7 { get; set; }
        public string Behavior1 { get; set; }
        public string Behavior2 { get; set; }
        public string Behavior3 { get; set; }
        public string Behavior4 { get; set; }
        public string Behavior5 { get; set; }
        public string Behavior6 { get; set; }
        public string Behavior7 { get; set; }
        public string AssignmentsCompletedThisMonth1 { get; set; }
        public string AssignmentsCompletedThisMonth2 { get; set; }
        public string AssignmentsCompletedThisMonth3 { get; set; }
        public string AssignmentsCompletedThisMonth4 { get; set; }
        public string AssignmentsCompletedThisMonth5 { get; set; }
        public string AssignmentsCompletedThisMonth6 { get; set; }
        public string AssignmentsCompletedThisMonth7 { get; set; }
        public string AcademicTrend1 { get; set; }
        public string AcademicTrend2 { get; set; }
        public string AcademicTrend3 { get; set; }
        public string AcademicTrend4 { get; set; }
        public string AcademicTrend5 { get; set; }
        public string AcademicTrend6 { get; set; }
        public string AcademicTrend7 { get; set; }
    }
}
