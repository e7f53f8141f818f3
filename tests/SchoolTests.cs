/*
 * Integration tests drive the school side of the billing API over HTTP: fee categories and fees,
 * faculty records, enquiry forms and their documents, progress reports, attendance, biometric
 * enrolment and punches, and user accounts. Each test calls the inherited Get, Post and Raw
 * helpers. It reads the JSON replies as JToken, and uses Raw's replies when a status code or
 * header matters. The Db helper at the end seeds rows or reads tables directly through the
 * "constr" connection string, so API writes can be checked in storage and API reads can be fed
 * with rows no endpoint here writes. Test data carries per-test tags such as T24 or T29-E1, and
 * missing rows are asked for with ids in the 990000 range that no test here creates.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BILLING.API.Tests
{
    public class SchoolTests : ApiTest
    {
        /// <summary>
        /// Read once for the class from the config entry named constr. Tests insert rows with it
        /// and then expect the API to return them, so it must name the same database the API under
        /// test uses.
        /// </summary>
        static readonly string Constr = ConfigurationManager.ConnectionStrings["constr"].ConnectionString;

        /// <summary>
        /// Only hands the fixture to the ApiTest base; the class keeps no state of its own.
        /// </summary>
        public SchoolTests(ApiFixture fixture) : base(fixture) { }

        [Fact]
        public void FeeCategoriesAreStoredListedAndFound()
        {
            // Two categories are posted so that deleting one can be shown to leave the other in
            // place.
            Post("api/FeeCategoryMasters/PostFeeCategoryMaster/", new { CategoryName = "Tuition" });
            Post("api/FeeCategoryMasters/PostFeeCategoryMaster/", new { CategoryName = "Transport" });
            // The Post replies are not read; category ids are found afterwards by name in the full
            // list.
            var list = (JArray)Get("api/FeeCategoryMasters/GetFeeCategoryMasters");
            Assert.Contains(list, c => (string)c["CategoryName"] == "Tuition");
            // Single fails if the list holds no row or more than one row named Transport, so this
            // name must stay unique to this test in the shared database.
            var transport = (int)list.Single(c => (string)c["CategoryName"] == "Transport")["CategoryId"];

            Assert.Equal("Transport", (string)Get("api/FeeCategoryMasters/GetFeeCategoryMaster/" + transport)["CategoryName"]);
            // A successful PUT answers 204 No Content with no body, so the change is checked
            // through a fresh GET.
            Assert.Equal(HttpStatusCode.NoContent, Raw(HttpMethod.Put, "api/FeeCategoryMasters/PutFeeCategoryMaster", new { CategoryId = transport, CategoryName = "Bus" }).StatusCode);
            Assert.Equal("Bus", (string)Get("api/FeeCategoryMasters/GetFeeCategoryMaster/" + transport)["CategoryName"]);

            // Deletion goes through a GET route and answers with the deleted row, which already
            // shows the new name.
            Assert.Equal("Bus", (string)Get("api/FeeCategoryMasters/DeleteFeeCategoryMaster/" + transport)["CategoryName"]);
            list = (JArray)Get("api/FeeCategoryMasters/GetFeeCategoryMasters");
            // Absence is checked by id rather than by name, so a Bus category from elsewhere
            // cannot hide a failed delete.
            Assert.DoesNotContain(list, c => (int)c["CategoryId"] == transport);
            Assert.Contains(list, c => (string)c["CategoryName"] == "Tuition");
        }

        [Fact]
        public void FeesShowTheirCategoryNameAndAreEditedAndDeleted()
        {
            // The category name carries the test's tag so Single can pick its id out of a list
            // shared with other tests.
            Post("api/FeeCategoryMasters/PostFeeCategoryMaster/", new { CategoryName = "Lab T24" });
            var lab = (int)((JArray)Get("api/FeeCategoryMasters/GetFeeCategoryMasters")).Single(c => (string)c["CategoryName"] == "Lab T24")["CategoryId"];
            Post("api/FeeMasters/PostFeeMaster/", new { Standed = "VII-T24", CategoryId = lab, Amount = 1500.50m });
            // Category id 990024 belongs to no category, which gives a fee whose category lookup
            // finds nothing.
            Post("api/FeeMasters/PostFeeMaster/", new { Standed = "VIII-T24", CategoryId = 990024, Amount = 2000m });

            var fees = (JArray)Get("api/FeeMasters/GetFeeMasters");
            // The fee list carries the category's name under Category, not just its id.
            var seventh = fees.Single(f => (string)f["Standed"] == "VII-T24");
            Assert.Equal("Lab T24", (string)seventh["Category"]);
            // 1500.50 checks that the fraction of Amount survives the round trip.
            Assert.Equal(1500.50m, (decimal)seventh["Amount"]);
            var eighth = fees.Single(f => (string)f["Standed"] == "VIII-T24");
            Assert.Equal(JTokenType.Null, eighth["Category"].Type); // a fee whose category does not exist shows none
            Assert.Equal(2000m, (decimal)eighth["Amount"]);

            // The list exposes the key as ID while the PUT body below sends it as Id.
            var id = (int)seventh["ID"];
            // The PUT repeats every field and changes only Amount, from 1500.50 to 1750; the
            // category must stay as it was.
            Assert.Equal(HttpStatusCode.NoContent, Raw(HttpMethod.Put, "api/FeeMasters/PutFeeMaster", new { Id = id, Standed = "VII-T24", CategoryId = lab, Amount = 1750m }).StatusCode);
            var fee = Get("api/FeeMasters/GetFeeMaster/" + id);
            Assert.Equal(1750m, (decimal)fee["Amount"]);
            Assert.Equal(lab, (int)fee["CategoryId"]);

            // Deletion again uses a GET route and answers with the deleted fee.
            Assert.Equal("VII-T24", (string)Get("api/FeeMasters/DeleteFeeMaster/" + id)["Standed"]);
            fees = (JArray)Get("api/FeeMasters/GetFeeMasters");
            Assert.DoesNotContain(fees, f => (string)f["Standed"] == "VII-T24");
            // The fee whose category is missing survives the other fee's deletion.
            Assert.Contains(fees, f => (string)f["Standed"] == "VIII-T24");
        }

        [Fact]
        public void FacultyIsCreatedWithALinkEditedShownWithDocumentAndDeleted()
        {
            // Raw is used instead of Post so the 201 status and the Location header can be read.
            var created = Raw(HttpMethod.Post, "api/FacultyMasters/PostFacultyMaster/", new { FacultyName = "Asha T25", ContactNo = "9800000025", DateOfBirth = "1990-05-04T00:00:00", Skills = "Algebra" });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            // The new row's ID is taken from the body of the 201 reply, read synchronously through
            // Result.
            var id = (int)JToken.Parse(created.Content.ReadAsStringAsync().Result)["ID"];
            // AbsolutePath drops scheme and host, so only the route and id are compared.
            Assert.Equal("/api/FacultyMasters/GetFacultyMaster/" + id, created.Headers.Location.AbsolutePath);
            // Following the Location header itself shows that it leads to the stored row.
            var stored = Get(created.Headers.Location.PathAndQuery);
            Assert.Equal("Asha T25", (string)stored["FacultyName"]);
            // DateOfBirth is sent as ISO text and comes back as a DateTime at midnight of the same
            // day.
            Assert.Equal(new DateTime(1990, 5, 4), (DateTime)stored["DateOfBirth"]);
            // A second faculty with only a name and skills serves as the one without a document
            // and as the row that must outlive the first one's deletion.
            var other = (int)Post("api/FacultyMasters/PostFacultyMaster/", new { FacultyName = "Binu T25", Skills = "Botany" })["ID"];

            // The PUT leaves DateOfBirth out, and the assertions below show that it then comes
            // back null rather than keeping its earlier value.
            Assert.Equal(HttpStatusCode.NoContent, Raw(HttpMethod.Put, "api/FacultyMasters/PutFacultyMaster", new { ID = id, FacultyName = "Asha T25", ContactNo = "9800000025", Skills = "Geometry", Languages = "Tamil" }).StatusCode);
            var edited = Get("api/FacultyMasters/GetFacultyMaster/" + id);
            Assert.Equal("Geometry", (string)edited["Skills"]);
            Assert.Equal("Tamil", (string)edited["Languages"]);
            Assert.Equal(JTokenType.Null, edited["DateOfBirth"].Type);

            var document = Encoding.UTF8.GetBytes("certificate of Asha");
            // The document row is written directly, keyed by the faculty id as text, with the raw
            // bytes as the document.
            Db.Query(Constr, "INSERT INTO FacultyImage (FacultyID, Documents) VALUES (@p0, @p1)", id.ToString(), document);
            // GetFacultyDetails answers a two-element array: the faculty row first, then the
            // document bytes as a base64 string.
            var details = (JArray)Get("api/FacultyMasters/GetFacultyDetails/" + id);
            Assert.Equal("Geometry", (string)details[0]["Skills"]);
            Assert.Equal(document, Convert.FromBase64String((string)details[1]));
            details = (JArray)Get("api/FacultyMasters/GetFacultyDetails/" + other);
            Assert.Equal("Binu T25", (string)details[0]["FacultyName"]);
            // Without a document row, the second element is JSON null.
            Assert.Equal(JTokenType.Null, details[1].Type);

            // Faculty deletion is a POST and answers with the deleted row.
            Assert.Equal("Asha T25", (string)Post("api/FacultyMasters/DeleteFacultyMaster/" + id)["FacultyName"]);
            // Raw lets the 404 for the deleted id be asserted as a status.
            Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Get, "api/FacultyMasters/GetFacultyMaster/" + id).StatusCode);
            Assert.Equal("Binu T25", (string)Get("api/FacultyMasters/GetFacultyMaster/" + other)["FacultyName"]);
        }

        [Fact]
        public void EnquiryFormsAreNumberedStoredEditedAndDeleted()
        {
            // the only test that writes enquiry forms: the fresh database starts the numbering
            Assert.Equal("EF0001", (string)Get("api/EnquiryForms/GetEnquiryFormId"));
            // Only SLNum is sent; the server assigns EFId and returns it in the 201 body.
            var created = Raw(HttpMethod.Post, "api/EnquiryForms/PostEnquiryForm", new { SLNum = "EF0001" });
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var first = (int)JToken.Parse(created.Content.ReadAsStringAsync().Result)["EFId"];
            // Storing EF0001 moves the offered number on to EF0002.
            Assert.Equal("EF0002", (string)Get("api/EnquiryForms/GetEnquiryFormId"));
            var second = (int)Post("api/EnquiryForms/PostEnquiryForm", new { SLNum = "EF0002" })["EFId"];

            // Lookup by SLNum answers an array; Single asserts that exactly one form carries
            // EF0002.
            Assert.Equal(second, (int)((JArray)Get("api/EnquiryForms/GetEnquiryForm/EF0002")).Single()["EFId"]);
            var all = (JArray)Get("api/EnquiryForms/GetEnquiryForms");
            Assert.Contains(all, f => (int)f["EFId"] == first && (string)f["SLNum"] == "EF0001");

            // Renumbering the first form to EF0041 shows that the offer follows the highest stored
            // number rather than the count: two forms exist, yet EF0042 is offered next.
            Assert.Equal(HttpStatusCode.NoContent, Raw(HttpMethod.Put, "api/EnquiryForms/PutEnquiryForm", new { EFId = first, SLNum = "EF0041" }).StatusCode);
            Assert.Empty((JArray)Get("api/EnquiryForms/GetEnquiryForm/EF0001"));
            Assert.Equal("EF0042", (string)Get("api/EnquiryForms/GetEnquiryFormId"));

            // This deletion uses HTTP DELETE and answers 200 OK.
            Assert.Equal(HttpStatusCode.OK, Raw(HttpMethod.Delete, "api/EnquiryForms/DeleteEnquiryForm/" + second).StatusCode);
            Assert.Empty((JArray)Get("api/EnquiryForms/GetEnquiryForm/EF0002"));
            // The renumbered form is untouched by the deletion of the other one.
            Assert.Single((JArray)Get("api/EnquiryForms/GetEnquiryForm/EF0041"));
        }

        [Fact]
        public void EnquiryDocumentsAreStoredAndWrittenAsFiles()
        {
            // Two documents with different text and a short byte array stand in for an uploaded
            // photo.
            byte[] pdfA = Encoding.UTF8.GetBytes("%PDF-1.4 enquiry A"), pdfB = Encoding.UTF8.GetBytes("%PDF-1.4 enquiry B"), photo = { 0xFF, 0xD8, 0xFF, 0x26 };
            // The upload takes a data URL and answers the stored bytes as base64; the round trip
            // to pdfA shows that the prefix up to the comma is not stored.
            Assert.Equal(pdfA, Convert.FromBase64String((string)Post("api/EnquiryForms/PostUploadImageFile", new { EQFormNum = "T26-A", EFPdf = "data:application/pdf;base64," + Convert.ToBase64String(pdfA) })));
            Post("api/EnquiryForms/PostUploadImageFile", new { EQFormNum = "T26-B", EFPdf = "data:application/pdf;base64," + Convert.ToBase64String(pdfB) });
            // Each stored document comes back with its EQFormNum and base64 EFPdf; Single requires
            // each tagged number to appear once.
            var pdfs = (JArray)Get("api/EnquiryForms/GetPdfEnquiryForms");
            Assert.Equal(pdfB, Convert.FromBase64String((string)pdfs.Single(p => (string)p["EQFormNum"] == "T26-B")["EFPdf"]));
            // The Id of the first document is needed for the route that writes it to disk.
            var idA = (int)pdfs.Single(p => (string)p["EQFormNum"] == "T26-A")["Id"];

            // documentDownloadPath is empty in the tests' config, so files land in the working folder
            var files = new[] { "T26-A.jpg", "T26-C.jpg", "T26-D.jpg", "T26-E.jpg" };
            // The finally block deletes every name in files even when an assertion fails, and
            // File.Delete does nothing for a file that is absent.
            try
            {
                // Fetching a stored document by id also writes its bytes to a file named after
                // EQFormNum with a .jpg extension, whatever the content.
                Assert.Equal("T26-A", (string)Get("api/EnquiryForms/GetpdfEnquiryForm/" + idA)["EQFormNum"]);
                Assert.Equal(pdfA, File.ReadAllBytes("T26-A.jpg"));
                // This upload answers the form number rather than the bytes and writes the file
                // straight away.
                Assert.Equal("T26-C", (string)Post("api/EnquiryForms/PostUploadUserImageFile", new { EQFormNum = "T26-C", EFPdf = "data:image/jpeg;base64," + Convert.ToBase64String(photo) }));
                Assert.Equal(photo, File.ReadAllBytes("T26-C.jpg"));
                // This route takes bare base64 with no data URL prefix.
                Assert.Equal("T26-D", (string)Post("api/EnquiryForms/DownloadandViewDocument", new { EQFormNum = "T26-D", EFPdf = Convert.ToBase64String(pdfB) }));
                Assert.Equal(pdfB, File.ReadAllBytes("T26-D.jpg"));
                // a number with folders in it still names a file in the documents folder
                Assert.Equal("2026/T26-E", (string)Post("api/EnquiryForms/DownloadandViewDocument", new { EQFormNum = "2026/T26-E", EFPdf = Convert.ToBase64String(pdfA) }));
                // Only the last segment of the number names the file, so 2026/T26-E lands as
                // T26-E.jpg.
                Assert.Equal(pdfA, File.ReadAllBytes("T26-E.jpg"));
            }
            finally
            {
                foreach (var f in files) File.Delete(f);
            }
        }

        [Fact]
        public void ProgressReportsGiveTheMonthsSubjectsAndGrades()
        {
            // Two months for one student and one month for another, so each lookup must pick both
            // the right month and the right student.
            Post("api/ProgressReport/PostProgressReport", Report("T27-S1", "June", 7, "B"));
            Post("api/ProgressReport/PostProgressReport", Report("T27-S1", "July", 99, "A"));
            Post("api/ProgressReport/PostProgressReport", Report("T27-S2", "June", 7, "C"));

            // The month and the student id travel in one path segment, joined by a comma, month
            // first.
            var july = Get("api/ProgressReport/GetStudentResult/July,T27-S1");
            Assert.Equal("July", (string)july["Month"]);
            Assert.Equal("VII-T27", (string)july["Standard"]);
            // Subject ids 1 to 6 come back as subject names; the id 99 that Report puts in slot 7
            // for this month matches no subject and comes back null.
            Assert.Equal(new[] { "English", "Mathematics", "Science", "Social Studies", "Hindi", "Computer Science", null },
                Enumerable.Range(1, 7).Select(i => (string)july["subject" + i]));
            // The reply's field names start in lower case; each gradeToDateN returns the posted
            // GradeToDateN unchanged, A1 to A7 for this month.
            Assert.Equal(Enumerable.Range(1, 7).Select(i => "A" + i), Enumerable.Range(1, 7).Select(i => (string)july["gradeToDate" + i]));
            Assert.Equal("A-behaviour3", (string)july["behavior3"]);
            Assert.Equal("A-done5", (string)july["assignmentsCompletedThisMonth5"]);
            Assert.Equal("A-trend7", (string)july["academicTrend7"]);
            // The other month keeps its own grades, B1 in slot 1, so the month selects the report.
            Assert.Equal("B1", (string)Get("api/ProgressReport/GetStudentResult/June,T27-S1")["gradeToDate1"]);

            // Getsubgrade gives one row per slot in slot order, each with its gradeToDate, C1 to
            // C7 for the second student.
            var grades = (JArray)Get("api/ProgressReport/Getsubgrade/T27-S2");
            Assert.Equal(Enumerable.Range(1, 7).Select(i => "C" + i), grades.Select(g => (string)g["gradeToDate"]));
        }

        /// <summary>
        /// Builds a report body with seven slots: subject ids 1 to 6, subject7 in slot 7, and text
        /// fields derived from grade and slot. For example, grade B and slot 3 give GradeToDate3
        /// B3, Behavior3 B-behaviour3, AssignmentsCompletedThisMonth3 B-done3 and AcademicTrend3
        /// B-trend3.
        /// </summary>
        static object Report(string sid, string month, int subject7, string grade)
        {
            var r = new JObject { ["SID"] = sid, ["Month"] = month, ["Standard"] = "VII-T27" };
            for (int i = 1; i <= 7; i++)
            {
                r["Subject" + i] = i == 7 ? subject7 : i;
                r["GradeToDate" + i] = grade + i;
                r["Behavior" + i] = grade + "-behaviour" + i;
                r["AssignmentsCompletedThisMonth" + i] = grade + "-done" + i;
                r["AcademicTrend" + i] = grade + "-trend" + i;
            }
            return r;
        }

        [Fact]
        public void AttendanceReportListsTheGradesDaysWithinTheRange()
        {
            // Rows go straight into tbl_Attendance: student A on the first and last day of the
            // range and the day after it, student B on the day before the range and one day inside
            // it, and a student of another grade inside it.
            foreach (var (sid, standard, date) in new[] {
                ("T28-A", "T28-IX", "2026-06-01"), ("T28-A", "T28-IX", "2026-06-10"), ("T28-A", "T28-IX", "2026-06-11"),
                ("T28-B", "T28-IX", "2026-05-31"), ("T28-B", "T28-IX", "2026-06-05"), ("T28-C", "T28-X", "2026-06-05") })
                Db.Query(Constr, "INSERT INTO tbl_Attendance (Sid, Standard, date) VALUES (@p0, @p1, @p2)", sid, standard, DateTime.Parse(date));

            // Dates are sent day first, and grade selects T28-IX, so only A's first two days and
            // B's day inside the range may come back.
            var rows = (JArray)Post("api/ReportOne/Postattendance", new { FDate = "01-06-2026", TDate = "10-06-2026", grade = "T28-IX" });
            // both ends of the range count, and each day once
            Assert.Equal(new[] { "T28-A 2026-06-01", "T28-A 2026-06-10", "T28-B 2026-06-05" },
                rows.Select(r => (string)r["Sid"] + " " + ((DateTime)r["date"]).ToString("yyyy-MM-dd")).OrderBy(s => s));
        }

        [Fact]
        public void BiometricEnrolmentIsRenewedAndPunchesAreRecorded()
        {
            // Raw shows that enrolment answers 201 Created.
            Assert.Equal(HttpStatusCode.Created, Raw(HttpMethod.Post, "api/Biometrics/PostBiometricsAuthentication", new { ID = 0, UserID = "T29-E1", UserName = "Ravi", Templateone = "tpl-1a", Templatetwo = "tpl-1b", Shift = "First Shift" }).StatusCode);
            Post("api/Biometrics/PostBiometricsAuthentication", new { ID = 0, UserID = "T29-E2", UserName = "Mala", Templateone = "tpl-2a", Templatetwo = "tpl-2b", Shift = "First Shift" });
            // Enrolling the same UserID again replaces its name, templates and shift; the Single
            // below requires exactly one Biometric row for it.
            Post("api/Biometrics/PostBiometricsAuthentication", new { ID = 0, UserID = "T29-E1", UserName = "Ravi K", Templateone = "tpl-1c", Templatetwo = "tpl-1d", Shift = "Second Shift" });
            var enrolled = Db.Query(Constr, "SELECT UserName, TemplateOne, TemplateTwo, Shift, LastUpdate FROM Biometric WHERE UserID = @p0", "T29-E1").Single();
            // LastUpdate equals DateTime.Today, so the enrolment stores the day with no time of
            // day.
            Assert.Equal(new object[] { "Ravi K", "tpl-1c", "tpl-1d", "Second Shift", DateTime.Today }, enrolled);

            // The punch time is stored as HH:mm text from the server's clock, so it is bracketed
            // between the minute before the call and the minute after it.
            var before = DateTime.Now.ToString("HH:mm");
            // VerificationDate is yesterday, yet PunchDate below is today, so the day of a punch
            // does not come from the request.
            Post("api/Biometrics/PostPunchData", new { UserID = "T29-E1", VerificationDate = DateTime.Today.AddDays(-1), Shift = "Second Shift" });
            var day = Db.Query(Constr, "SELECT EmpName, PunchDate, FirstIn, BreakOut FROM AttendanceMst WHERE EmpId = @p0", "T29-E1").Single();
            var punches = Db.Query(Constr, "SELECT InOne, OutOne FROM InOutData WHERE EmpId = @p0", "T29-E1").Single();
            Assert.Equal("Ravi K", day[0]);
            Assert.Equal(DateTime.Today, day[1]);
            // InRange compares the strings, which orders zero-padded HH:mm values as times.
            Assert.InRange((string)day[2], before, DateTime.Now.ToString("HH:mm"));
            Assert.Equal(DBNull.Value, day[3]);
            // The first punch writes one time to both AttendanceMst.FirstIn and InOutData.InOne;
            // BreakOut and OutOne stay DBNull.
            Assert.Equal(day[2], punches[0]);
            Assert.Equal(DBNull.Value, punches[1]);

            // a second punch on the same day is a break out, and the next slot of the day's punches
            Post("api/Biometrics/PostPunchData", new { UserID = "T29-E1", VerificationDate = DateTime.Today, Shift = "Second Shift" });
            // After the second punch, BreakOut holds the new time; InOne and OutOne mirror FirstIn
            // and BreakOut, and InTwo stays empty.
            day = Db.Query(Constr, "SELECT FirstIn, BreakOut FROM AttendanceMst WHERE EmpId = @p0", "T29-E1").Single();
            punches = Db.Query(Constr, "SELECT InOne, OutOne, InTwo FROM InOutData WHERE EmpId = @p0", "T29-E1").Single();
            Assert.InRange((string)day[1], before, DateTime.Now.ToString("HH:mm"));
            Assert.Equal(new[] { day[0], day[1], DBNull.Value }, punches);
            // Enrolment alone creates no attendance rows for a user; only a punch does.
            Assert.Empty(Db.Query(Constr, "SELECT Id FROM AttendanceMst WHERE EmpId = @p0", "T29-E2"));
        }

        [Fact]
        public void TheFirstPunchOfADayStartsTheDaysRows()
        {
            // enrolled today, the first punch carries today's date
            Post("api/Biometrics/PostBiometricsAuthentication", new { ID = 0, UserID = "T29-E3", UserName = "Geetha", Shift = "First Shift" });
            // The enrolment sent no templates, and a punch still needs only UserID, date and
            // shift.
            Post("api/Biometrics/PostPunchData", new { UserID = "T29-E3", VerificationDate = DateTime.Today, Shift = "First Shift" });
            var firstIn = Db.Query(Constr, "SELECT FirstIn FROM AttendanceMst WHERE EmpId = @p0", "T29-E3").Single()[0];
            // The day's first punch writes the same time to FirstIn and to InOne of a new
            // InOutData row.
            Assert.Equal(firstIn, Db.Query(Constr, "SELECT InOne FROM InOutData WHERE EmpId = @p0", "T29-E3").Single()[0]);

            // yesterday's punches left without an out punch stay as they were
            Post("api/Biometrics/PostBiometricsAuthentication", new { ID = 0, UserID = "T29-E4", UserName = "Hari", Shift = "Second Shift" });
            // An open row from yesterday, with an in time and no out time, is planted directly
            // with a LastUpdate inside yesterday.
            Db.Query(Constr, "INSERT INTO InOutData (EmpId, InOne, LastUpdate) VALUES (@p0, @p1, @p2)", "T29-E4", "11:05", DateTime.Today.AddDays(-1).AddHours(11));
            // The punch adds a second InOutData row instead of closing yesterday's open one.
            Post("api/Biometrics/PostPunchData", new { UserID = "T29-E4", VerificationDate = DateTime.Today.AddDays(-1), Shift = "Second Shift" });
            // ORDER BY Id makes rows[0] the planted row and rows[1] the new one.
            var rows = Db.Query(Constr, "SELECT InOne, OutOne FROM InOutData WHERE EmpId = @p0 ORDER BY Id", "T29-E4");
            Assert.Equal(new object[] { "11:05", DBNull.Value }, rows[0]);
            Assert.Equal(new[] { Db.Query(Constr, "SELECT FirstIn FROM AttendanceMst WHERE EmpId = @p0", "T29-E4").Single()[0], DBNull.Value }, rows[1]);
        }

        [Fact]
        public void BiometricTimesCountFromTheShiftStartAndTheBreakAllowance()
        {
            // Each shift is paired with the start time the test expects; each user is enrolled and
            // punches once.
            foreach (var (user, shift, start) in new[] { ("T29-E5", "First Shift", "09:45"), ("T29-E6", "Second Shift", "11:00") })
            {
                Post("api/Biometrics/PostBiometricsAuthentication", new { ID = 0, UserID = user, UserName = user, Shift = shift });
                Post("api/Biometrics/PostPunchData", new { UserID = user, VerificationDate = DateTime.Today.AddDays(-1), Shift = shift });
                var day = Db.Query(Constr, "SELECT FirstIn, EarlyIn, LateIn FROM AttendanceMst WHERE EmpId = @p0", user).Single();
                // EarlyIn is measured from the punch to the shift start and LateIn from the shift
                // start to the punch, each 00:00 when not positive. A punch at 10:15 on the shift
                // starting at 09:45 gives EarlyIn 00:00 and LateIn 00:30.
                Assert.Equal(new object[] { Span((string)day[0], start), Span(start, (string)day[0]) }, new[] { day[1], day[2] });
            }

            // a break of 70 minutes is 25 over the 45 allowed
            Db.Query(Constr, "UPDATE AttendanceMst SET BreakOut = @p1 WHERE EmpId = @p0", "T29-E5", DateTime.Now.AddMinutes(-70).ToString("HH:mm"));
            Post("api/Biometrics/PostPunchData", new { UserID = "T29-E5", VerificationDate = DateTime.Today, Shift = "First Shift" });
            var breaks = Db.Query(Constr, "SELECT TotalBreak, ExtraBreak FROM AttendanceMst WHERE EmpId = @p0", "T29-E5").Single();
            // The expected extra is computed from the stored TotalBreak less the 45-minute
            // allowance, not assumed to be 25, because both times are whole minutes taken at
            // different moments.
            var extra = (int)TimeSpan.Parse((string)breaks[0]).TotalMinutes - 45;
            // Over the allowance, ExtraBreak is hours:minutes with no zero padding, so 25 extra
            // minutes give 25/60 = 0 and 25%60 = 25, that is 0:25; otherwise it is 00:00.
            Assert.Equal(extra > 0 ? extra / 60 + ":" + extra % 60 : "00:00", breaks[1]);
        }

        /// <summary>
        /// Returns to minus from as hh:mm, or 00:00 when the difference is zero or negative: from
        /// 09:45 to 10:15 gives 00:30, and from 10:15 to 09:45 gives 00:00.
        /// </summary>
        static string Span(string from, string to)
        {
            var span = TimeSpan.Parse(to) - TimeSpan.Parse(from);
            return span > TimeSpan.Zero ? span.ToString(@"hh\:mm") : "00:00";
        }

        [Fact]
        public void BiometricsRejectAMalformedEnrolmentAndIgnorePunchesOfStrangers()
        {
            // A non-numeric ID makes the enrolment answer 400 and store no Biometric row.
            Assert.Equal(HttpStatusCode.BadRequest, Raw(HttpMethod.Post, "api/Biometrics/PostBiometricsAuthentication", new { ID = "first", UserID = "T29-X" }).StatusCode);
            Assert.Empty(Db.Query(Constr, "SELECT ID FROM Biometric WHERE UserID = @p0", "T29-X"));
            // A punch from a UserID that was never enrolled leaves no AttendanceMst or InOutData
            // rows.
            Post("api/Biometrics/PostPunchData", new { UserID = "T29-X", VerificationDate = DateTime.Today.AddDays(-1), Shift = "First Shift" });
            Assert.Empty(Db.Query(Constr, "SELECT Id FROM AttendanceMst WHERE EmpId = @p0", "T29-X"));
            Assert.Empty(Db.Query(Constr, "SELECT Id FROM InOutData WHERE EmpId = @p0", "T29-X"));
        }

        [Fact]
        public void UsersRegisterAndUpdateTheirProfile()
        {
            // Register answers Succeeded and the new UserID; role 1 later shows as Admin.
            var anita = Post("api/Account/Register", new { FirstName = "Anita", LastName = "Rao", UserName = "t30-anita", Email = "anita@t30.in", PhoneNumber = "9800000030", UserRole = 1 });
            Assert.True((bool)anita["Succeeded"]);
            // The second user is registered without a last name or phone number.
            var vikram = Post("api/Account/Register", new { FirstName = "Vikram", UserName = "t30-vikram", Email = "vikram@t30.in", UserRole = 1 });
            int anitaId = (int)anita["UserID"], vikramId = (int)vikram["UserID"];
            Assert.NotEqual(anitaId, vikramId);

            // GetUserDetails adds the role's name as RoleName next to the profile fields.
            var user = Get("api/Custom/GetUserDetails/" + anitaId);
            Assert.Equal(new[] { "Anita", "t30-anita", "anita@t30.in", "9800000030", "Admin" },
                new[] { "FirstName", "UserName", "Email", "PhoneNumber", "RoleName" }.Select(k => (string)user[k]));

            // The update resends the whole profile, changing first name, email and phone.
            Post("api/Custom/PostUpdateUser", new { UserID = anitaId, FirstName = "Anitha", LastName = "Rao", UserName = "t30-anita", Email = "anitha@t30.in", PhoneNumber = "9800000031", UserRole = 1 });
            user = Get("api/Custom/GetUserDetails/" + anitaId);
            Assert.Equal(new[] { "Anitha", "anitha@t30.in", "9800000031", "Admin" }, new[] { "FirstName", "Email", "PhoneNumber", "RoleName" }.Select(k => (string)user[k]));
            // The other user's profile is unaffected by the update.
            Assert.Equal("Vikram", (string)Get("api/Custom/GetUserDetails/" + vikramId)["FirstName"]);
        }

        [Fact]
        public void UserNamesAreUniqueAndUnknownUsersOrRolesGiveNothing()
        {
            var first = Post("api/Account/Register", new { FirstName = "Kiran", UserName = "t30-kiran", UserRole = 1 });
            // A repeated UserName fails with a message naming it, and the first account keeps its
            // data.
            var again = Post("api/Account/Register", new { FirstName = "Kiran Two", UserName = "t30-kiran" });
            Assert.False((bool)again["Succeeded"]);
            Assert.Equal("User name t30-kiran is already taken.", (string)again["Message"]);
            // A registration with no UserName also fails.
            Assert.False((bool)Post("api/Account/Register", new { FirstName = "Nameless" })["Succeeded"]);
            Assert.Equal("Kiran", (string)Get("api/Custom/GetUserDetails/" + (int)first["UserID"])["FirstName"]);

            // An unknown user id answers a JSON null body.
            Assert.Equal(JTokenType.Null, Get("api/Custom/GetUserDetails/990030").Type);
            // Role 990030 matches no role; the id is stored anyway, and the user is still
            // returned, with RoleName null.
            Post("api/Custom/PostUpdateUser", new { UserID = (int)first["UserID"], FirstName = "Kiran", UserName = "t30-kiran", UserRole = 990030 });
            var user = Get("api/Custom/GetUserDetails/" + (int)first["UserID"]);
            Assert.Equal(990030, (int)user["UserRole"]);
            Assert.Equal(JTokenType.Null, user["RoleName"].Type);
        }

        [Fact]
        public void MissingSchoolRowsAnswerNotFound()
        {
            // Each entry pairs a method and route with a body where one is needed, naming an id in
            // the 9900xx range or a student with no report, and every one must answer 404.
            var calls = new (HttpMethod, string, object)[] {
                (HttpMethod.Get, "api/FeeCategoryMasters/GetFeeCategoryMaster/990023", null),
                (HttpMethod.Put, "api/FeeCategoryMasters/PutFeeCategoryMaster", new { CategoryId = 990023, CategoryName = "None" }),
                (HttpMethod.Get, "api/FeeCategoryMasters/DeleteFeeCategoryMaster/990023", null),
                (HttpMethod.Get, "api/FeeMasters/GetFeeMaster/990024", null),
                (HttpMethod.Put, "api/FeeMasters/PutFeeMaster", new { Id = 990024, Standed = "None", Amount = 1m }),
                (HttpMethod.Get, "api/FeeMasters/DeleteFeeMaster/990024", null),
                (HttpMethod.Get, "api/FacultyMasters/GetFacultyMaster/990025", null),
                (HttpMethod.Put, "api/FacultyMasters/PutFacultyMaster", new { ID = 990025, FacultyName = "None" }),
                (HttpMethod.Post, "api/FacultyMasters/DeleteFacultyMaster/990025", null),
                (HttpMethod.Put, "api/EnquiryForms/PutEnquiryForm", new { EFId = 990026, SLNum = "EF9999" }),
                (HttpMethod.Delete, "api/EnquiryForms/DeleteEnquiryForm/990026", null),
                (HttpMethod.Get, "api/EnquiryForms/GetpdfEnquiryForm/990026", null),
                (HttpMethod.Get, "api/ProgressReport/GetStudentResult/June,T27-S9", null),
                (HttpMethod.Post, "api/Custom/DeleteImage/990031", null),
                (HttpMethod.Get, "api/FeeMasters/DeleteGallary/990031", null) };
            // The assertion message names the call, so a failure shows which route answered
            // differently.
            foreach (var (method, url, body) in calls)
                Assert.True(Raw(method, url, body).StatusCode == HttpStatusCode.NotFound, method + " " + url);
        }
    }

    /// <summary>
    /// Runs SQL directly against the test database for seeding and for checks that no endpoint
    /// exposes.
    /// </summary>
    static class Db
    {
        /// <summary>
        /// Returns every row read, each as an object array of column values in select order.
        /// </summary>
        public static List<object[]> Query(string connection, string sql, params object[] values)
        {
            using (var con = new SqlConnection(connection))
            using (var cmd = new SqlCommand(sql, con))
            {
                // Parameters are named @p0, @p1 and so on by position, so the SQL text must use
                // those names; AddWithValue infers each SQL type from the value's CLR type.
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                con.Open();
                var rows = new List<object[]>();
                // Statements that return no rows, such as INSERT, UPDATE or DELETE, yield an empty
                // list.
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        // GetValues stores DBNull.Value for SQL NULL, which is why tests compare
                        // against DBNull.Value and not null.
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                return rows;
            }
        }
    }
}
