/*
 * Stores and reads students' monthly progress reports through a Web API controller that shares one
 * Entity Framework context across all its actions. Each report holds seven numbered subject slots,
 * and every slot has a grade, behavior, assignment count and trend. GetStudentResult finds one
 * report by month and student and copies it into ReportData, turning each subject id into a
 * subject name through Getsubname. Getsubgrade returns only subject/grade pairs for a student,
 * leaving subjects as ids, and the overridden Dispose releases the shared context.
 */
using Application.Dal.DataModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace Application.Api.Controllers
{
    public class ProgressReportController : ApiController
    {
        public class timtableMasterDetails
        {
            public int Id { get; set; }
            public string Subject { get; set; }
            public string Class { get; set; }
            public string Week { get; set; }
            public string Day { get; set; }
            public int DayId { get; set; }
            public string Fromtime { get; set; }
            public string totime { get; set; }
            public string Semister { get; set; }
            public string period { get; set; }
            public string UserId { get; set; }
            public DateTime? CreatedOn { get; set; }
            public string CreatedBy { get; set; }
            public DateTime? ModifiedOn { get; set; }
            public string ModifiedBy { get; set; }
        }

        public class ttVM
        {
            public List<timtableMasterDetails> Alltimetable { get; set; }


        }

        /// <summary>
        /// Holds one subject/grade pair in the list that Getsubgrade returns; subject carries the
        /// subject id as text, not its name.
        /// </summary>
        public class subgradeVM
        {
            public string subject { get; set; }
            public string gradeToDate { get; set; }
        }
        /// <summary>
        /// One context per controller instance, used by every action and by Getsubname, and
        /// released in Dispose.
        /// </summary>
        CpsEntities db = new CpsEntities();
        [ResponseType(typeof(ProgressReport))]
        public IHttpActionResult PostProgressReport(ProgressReport data)
        {
            db.ProgressReports.Add(data);
            db.SaveChanges();
            return Ok();
        }
        /// <summary>
        /// The id packs two values separated by a comma, month first and student id second.
        /// </summary>
        public IHttpActionResult GetStudentResult(string id)
        {
            // For "March,S01", f[0] is "March" and f[1] is "S01". Parts after the second are
            // ignored, and an id with no comma has no f[1], so the indexing throws before any
            // query runs.
            string[] f = id.Split(',');
            string month = f[0];
            string sid = f[1];
            // No ordering is given, so if several rows share this student and month, which one is
            // read is up to the database. 404 is returned only when none match.
            var p = db.ProgressReports.Where(c => c.SID == sid && c.Month == month).FirstOrDefault();
            if (p == null)
            {
                return NotFound();
            }

            ReportData pr = new ReportData();

            pr.Sid = p.SID;
            pr.Standard = p.Standard;
            // Each of the seven calls runs its own query against SubjectMasters, so building one
            // result costs up to eight database round trips.
            pr.subject1 = Getsubname(p.Subject1);
            pr.subject2 = Getsubname(p.Subject2);
            pr.subject3 = Getsubname(p.Subject3);
            pr.subject4 = Getsubname(p.Subject4);
            pr.subject5 = Getsubname(p.Subject5);
            pr.subject6 = Getsubname(p.Subject6);
            pr.subject7 = Getsubname(p.Subject7);
            // Month, grades, behaviors, assignment counts and trends are copied through unchanged;
            // only the subject slots are transformed.
            pr.Month = p.Month;
            pr.gradeToDate1 = p.GradeToDate1;
            pr.gradeToDate2 = p.GradeToDate2;
            pr.gradeToDate3 = p.GradeToDate3;
            pr.gradeToDate4 = p.GradeToDate4;
            pr.gradeToDate5 = p.GradeToDate5;
            pr.gradeToDate6 = p.GradeToDate6;
            pr.gradeToDate7 = p.GradeToDate7;

            pr.behavior1 = p.Behavior1;
            pr.behavior2 = p.Behavior2;
            pr.behavior3 = p.Behavior3;
            pr.behavior4 = p.Behavior4;
            pr.behavior5 = p.Behavior5;
            pr.behavior6 = p.Behavior6;
            pr.behavior7 = p.Behavior7;



            pr.assignmentsCompletedThisMonth1 = p.AssignmentsCompletedThisMonth1;
            pr.assignmentsCompletedThisMonth2 = p.AssignmentsCompletedThisMonth2;
            pr.assignmentsCompletedThisMonth3 = p.AssignmentsCompletedThisMonth3;
            pr.assignmentsCompletedThisMonth4 = p.AssignmentsCompletedThisMonth4;
            pr.assignmentsCompletedThisMonth5 = p.AssignmentsCompletedThisMonth5;
            pr.assignmentsCompletedThisMonth6 = p.AssignmentsCompletedThisMonth6;
            pr.assignmentsCompletedThisMonth7 = p.AssignmentsCompletedThisMonth7;

            pr.academicTrend1 = p.AcademicTrend1;
            pr.academicTrend2 = p.AcademicTrend2;
            pr.academicTrend3 = p.AcademicTrend3;
            pr.academicTrend4 = p.AcademicTrend4;
            pr.academicTrend5 = p.AcademicTrend5;
            pr.academicTrend6 = p.AcademicTrend6;
            pr.academicTrend7 = p.AcademicTrend7;

            return Ok(pr);
        }

        /// <summary>
        /// Response shape for GetStudentResult: the seven numbered slots match ProgressReport's
        /// Subject1..7 and related columns, but the subjects are names instead of ids.
        /// </summary>
        public class ReportData
        {
            public string Sid { get; set; }
            public string Standard { get; set; }
            public string Month { get; set; }
            public string subject1 { get; set; }
            public string subject2 { get; set; }
            public string subject3 { get; set; }
            public string subject4 { get; set; }
            public string subject5 { get; set; }
            public string subject6 { get; set; }
            public string subject7 { get; set; }



            public string assignmentsCompletedThisMonth1 { get; set; }
            public string assignmentsCompletedThisMonth2 { get; set; }
            public string assignmentsCompletedThisMonth3 { get; set; }
            public string assignmentsCompletedThisMonth4 { get; set; }
            public string assignmentsCompletedThisMonth5 { get; set; }
            public string assignmentsCompletedThisMonth6 { get; set; }
            public string assignmentsCompletedThisMonth7 { get; set; }


            public string academicTrend1 { get; set; }
            public string academicTrend2 { get; set; }
            public string academicTrend3 { get; set; }
            public string academicTrend4 { get; set; }
            public string academicTrend5 { get; set; }
            public string academicTrend6 { get; set; }
            public string academicTrend7 { get; set; }


            public string gradeToDate1 { get; set; }
            public string gradeToDate2 { get; set; }
            public string gradeToDate3 { get; set; }
            public string gradeToDate4 { get; set; }
            public string gradeToDate5 { get; set; }
            public string gradeToDate6 { get; set; }
            public string gradeToDate7 { get; set; }


            public string behavior1 { get; set; }
            public string behavior2 { get; set; }
            public string behavior3 { get; set; }
            public string behavior4 { get; set; }
            public string behavior5 { get; set; }
            public string behavior6 { get; set; }
            public string behavior7 { get; set; }
        }


        /// <summary>
        /// Returns the Subject text of the SubjectMasters row whose Id equals subjectId, or null
        /// when no row matches.
        /// </summary>
        private string Getsubname(int? subjectId)
        {
            var res = db.SubjectMasters.Where(c => c.Id == subjectId).Select(c => c.Subject).FirstOrDefault();

            return res;
        }

        /// <summary>
        /// The id here is a bare student id with no month part, unlike GetStudentResult.
        /// </summary>
        public IHttpActionResult Getsubgrade([FromUri(Name = "id")] string id)
        {
            var Id = id;
            // Always gets exactly seven entries, one per slot, even when the student has no
            // report; in that case every subject is "" and every grade is null.
            List<subgradeVM> mainList = new List<subgradeVM>();

            // Subject and grade are fetched by separate queries, fourteen in all. None is ordered,
            // so when the student has reports for several months, the database decides which row
            // each query reads.
            var s1 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.Subject1).FirstOrDefault();
            var g1 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.GradeToDate1).FirstOrDefault();
            // Convert.ToString turns the nullable subject id into text, so 12 becomes "12" and a
            // null id becomes an empty string. No name lookup is done here.
            subgradeVM subgrade1 = new subgradeVM { subject = Convert.ToString(s1), gradeToDate = g1 };
            mainList.Add(subgrade1);



            var s2 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.Subject2).FirstOrDefault();
            var g2 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.GradeToDate2).FirstOrDefault();
            subgradeVM subgrade2 = new subgradeVM { subject = Convert.ToString(s2), gradeToDate = g2 };
            mainList.Add(subgrade2);



            var s3 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.Subject3).FirstOrDefault();
            var g3 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.GradeToDate3).FirstOrDefault();
            subgradeVM subgrade3 = new subgradeVM { subject = Convert.ToString(s3), gradeToDate = g3 };
            mainList.Add(subgrade3);



            var s4 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.Subject4).FirstOrDefault();
            var g4 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.GradeToDate4).FirstOrDefault();
            subgradeVM subgrade4 = new subgradeVM { subject = Convert.ToString(s4), gradeToDate = g4 };
            mainList.Add(subgrade4);



            var s5 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.Subject5).FirstOrDefault();
            var g5 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.GradeToDate5).FirstOrDefault();
            subgradeVM subgrade5 = new subgradeVM { subject = Convert.ToString(s5), gradeToDate = g5 };
            mainList.Add(subgrade5);


            var s6 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.Subject6).FirstOrDefault();
            var g6 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.GradeToDate6).FirstOrDefault();
            subgradeVM subgrade6 = new subgradeVM { subject = Convert.ToString(s6), gradeToDate = g6 };
            mainList.Add(subgrade6);

            // The seventh slot is handled the same way as the first six, completing the fixed list
            // of seven.
            var s7 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.Subject7).FirstOrDefault();
            var g7 = db.ProgressReports.Where(c => c.SID == Id).Select(c => c.GradeToDate7).FirstOrDefault();
            subgradeVM subgrade7 = new subgradeVM { subject = Convert.ToString(s7), gradeToDate = g7 };
            mainList.Add(subgrade7);

            return Ok(mainList);
        }

        /// <summary>
        /// Disposing the context here ties its lifetime to the controller. After this runs, any
        /// later use of db by the same instance would fail.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
