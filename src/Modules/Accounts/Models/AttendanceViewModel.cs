/*
 * Attendance query input: from and to dates as text, plus a grade.
 */
namespace BILLING.API.Modules.Accounts.Models
{
    public class attendancelist
    {
        public string FDate { get; set; }
        public string TDate { get; set; }
        public string grade { get; set; }
    }
}
