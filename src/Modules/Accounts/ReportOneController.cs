/*
 * Serves POST report endpoints: bank reconciliation lists for receipts and payments, and an
 * attendance list. Each reconciliation endpoint parses a day-first date range and turns the posted
 * bank id into a MinorGroupCode. On a thread-pool thread it then walks every header row booked
 * against that code, and for each one scans the whole detail table. It splits each row's
 * "day-month-year" text date and keeps rows whose number matches and whose date falls in the
 * range. All actions share one CpsEntities context held in a field, which is released in Dispose.
 */
using Application.Dal.DataModel;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using BILLING.API.Modules.Accounts.Models;
using System.Globalization;
using System.Net.Http;
using System.Data;

namespace BILLING.API.Modules.Accounts
{
    public class ReportOneController : ApiController
    {
        /// <summary>
        /// One context per controller instance, used by every action and by the lambdas passed to
        /// Task.Run; Dispose is what frees it.
        /// </summary>
        CpsEntities db = new CpsEntities();

        [HttpPost]
        [Route("api/ReportOne/PostReconcilUnCreditedCheques/")]
        public async Task<IHttpActionResult> PostReconcilUnCreditedCheques([FromBody] reconcilunreceipt uncrediteddata)
        {
            // The en-IN culture reads dates day first. A value with no time part parses to
            // midnight, so a cheque dated on the to-date still passes the <= tdate test below.
            // Input that cannot be parsed throws FormatException.
            DateTime fdate = DateTime.Parse(uncrediteddata.BankReconcilReceiptFDate, CultureInfo.CreateSpecificCulture("en-IN"));
            DateTime tdate = DateTime.Parse(uncrediteddata.BankReconcilReceiptTDate, CultureInfo.CreateSpecificCulture("en-IN"));

            string bankid = uncrediteddata.BankId;
            // ID is compared as text against the posted id; bankcode is null when no group
            // matches.
            var bankcode = db.MinorGroupMasters.Where(c => c.ID.ToString() == bankid).Select(c => c.MinorGroupCode).FirstOrDefault();
            List<ReceiptCreditDetail> unlist = new List<ReceiptCreditDetail>();
            List<ReceiptCreditDetail> receiptslist = new List<ReceiptCreditDetail>();
            // Runs the synchronous enumeration off the request thread, and the action awaits it
            // before returning the list.
            await Task.Run(() =>
            {
                // Each debit row for the bank triggers a full scan of ReceiptCreditDetails, so the
                // work grows with debit rows times credit rows.
                foreach (var i in db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == bankcode))
                {
                    foreach (var q in db.ReceiptCreditDetails)
                    {
                        // ReceiptDate is text in day-month-year order: index 0 is the day and
                        // index 2 the year. Fewer than three parts, non-numeric parts or an
                        // impossible date will throw and fail the request.
                        var a = q.ReceiptDate.Split('-');
                        int year = Convert.ToInt32(a[2]);
                        int month = Convert.ToInt32(a[1]);
                        int day = Convert.ToInt32(a[0]);
                        DateTime chequedate = new DateTime(year, month, day);
                        // MaxValue makes an unrealised cheque count as still outstanding at the
                        // end of the range.
                        DateTime realisationdate = DateTime.MaxValue; // never realised

                        if (q.RealisationDate != null)
                        {
                            var b = q.RealisationDate.Split('-');
                            int year1 = Convert.ToInt32(b[2]);
                            int month1 = Convert.ToInt32(b[1]);
                            int day1 = Convert.ToInt32(b[0]);
                            realisationdate = new DateTime(year1, month1, day1);
                        }

                        // A cheque counts as uncredited when it is dated inside the range, has a
                        // non-empty cheque number and belongs to this bank's receipt. It must also
                        // be realised after tdate or not at all. One realised on tdate itself is
                        // dropped; one realised the next day is kept. A null ChequeNumber passes
                        // the != "" test.
                        if (chequedate >= fdate && chequedate <= tdate && q.ChequeNumber != "" && q.ReceiptNumber == i.ReceiptNumber && realisationdate > tdate)
                        {
                            receiptslist.Add(q);
                        }
                    }
                }
            });
            // A credit row is added once per matching debit row, so it repeats if several debit
            // rows share its receipt number.
            return Ok(receiptslist);
        }

        [HttpPost]
        [Route("api/ReportOne/PostBankReconcilReceipts/")]
        public async Task<IHttpActionResult> PostBankReconcilReceipts([FromBody] reconcilreceipt rr)
        {
            DateTime fdate = DateTime.Parse(rr.BankReconcilReceiptFDate, CultureInfo.CreateSpecificCulture("en-IN"));
            DateTime tdate = DateTime.Parse(rr.BankReconcilReceiptTDate, CultureInfo.CreateSpecificCulture("en-IN"));

            string bankid = rr.BankId;
            var bankcode = db.MinorGroupMasters.Where(c => c.ID.ToString() == bankid).Select(c => c.MinorGroupCode).FirstOrDefault();

            List<ReceiptCreditDetail> reconcilreceiptslist = new List<ReceiptCreditDetail>();
            await Task.Run(() =>
            {
                // Unlike the uncredited report, there is no cheque or realisation filter here, so
                // every receipt for the bank dated in the range is listed.
                foreach (var i in db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == bankcode))
                {
                    foreach (var q in db.ReceiptCreditDetails)
                    {
                        var a = q.ReceiptDate.Split('-');
                        int year = Convert.ToInt32(a[2]);
                        int month = Convert.ToInt32(a[1]);
                        int day = Convert.ToInt32(a[0]);
                        DateTime chequedate = new DateTime(year, month, day);
                        // Both ends of the range are inclusive, as midnight-based dates compared
                        // with >= and <=.
                        if (chequedate >= fdate && chequedate <= tdate && q.ReceiptNumber == i.ReceiptNumber)
                        {
                            reconcilreceiptslist.Add(q);
                        }
                    }
                }
            });
            return Ok(reconcilreceiptslist);
        }

        [HttpPost]
        [Route("api/ReportOne/PostBankReconcilPayments/")]
        public async Task<IHttpActionResult> PostBankReconcilPayments([FromBody] reconcilpayment pr)
        {
            DateTime fdate = DateTime.Parse(pr.BankReconcilPaymentFDate, CultureInfo.CreateSpecificCulture("en-IN"));
            DateTime tdate = DateTime.Parse(pr.BankReconcilPaymentTDate, CultureInfo.CreateSpecificCulture("en-IN"));

            string bankid = pr.BankId;

            // Same id-to-code lookup as for receipts; a null code comes back when the id is
            // unknown.
            var bankcode = db.MinorGroupMasters.Where(c => c.ID.ToString() == bankid).Select(c => c.MinorGroupCode).FirstOrDefault();

            List<PaymentDebitDetail> reconcilpaymentslist = new List<PaymentDebitDetail>();
            await Task.Run(() =>
            {
                // For payments the roles are reversed: the bank is the CreditToAccountId on credit
                // rows, and the matching debit detail rows are returned.
                foreach (var i in db.PaymentCreditDetails.Where(c => c.CreditToAccountId == bankcode))
                {
                    foreach (var q in db.PaymentDebitDetails)
                    {

                        // PaymentDate uses the same day-month-year text form and throws on the
                        // same malformed input.
                        var a = q.PaymentDate.Split('-');
                        int year = Convert.ToInt32(a[2]);
                        int month = Convert.ToInt32(a[1]);
                        int day = Convert.ToInt32(a[0]);
                        DateTime paydate = new DateTime(year, month, day);
                        if (paydate >= fdate && paydate <= tdate && q.PaymentNumber == i.PaymentNumber)
                        {
                            reconcilpaymentslist.Add(q);
                        }
                    }
                }
            });
            return Ok(reconcilpaymentslist);
        }

        [HttpPost]
        [Route("api/ReportOne/Postattendance/")]
        public async Task<IHttpActionResult> Postattendance([FromBody] attendancelist pr)
        {
            try
            {
                // Convert.ToDateTime uses the current thread culture, not the fixed en-IN culture
                // the reconciliation endpoints use.
                DateTime fdate = Convert.ToDateTime(pr.FDate);
                DateTime tdate = Convert.ToDateTime(pr.TDate);
                String grade = pr.grade;

                // Finds a Standard value whose text equals grade; sd is the type's default when no
                // row matches.
                var sd = db.tbl_Attendance.Where(c => c.Standard.ToString() == grade).Select(c => c.Standard).FirstOrDefault();
                List<tbl_Attendance> attlist = new List<tbl_Attendance>();
                await Task.Run(() =>
                {
                    // Collects each distinct student id in that standard. The inner scan reads
                    // every attendance row of all standards, so a student's rows recorded under
                    // another standard within the range are included too.
                    foreach (var i in db.tbl_Attendance.Where(c => c.Standard == sd).Select(c => c.Sid).Distinct())
                    {
                        foreach (var q in db.tbl_Attendance)
                        {
                            DateTime d = Convert.ToDateTime(q.date);
                            if (d >= fdate && d <= tdate && q.Sid == i)
                            {
                                attlist.Add(q);
                            }
                        }
                    }
                });
                return Ok(attlist);
            }
            catch (Exception e)
            {
                // Rethrows, so a parse or query failure surfaces as an error response rather than
                // an empty list.
                throw e;
            }
        }

        [HttpPost]
        [Route("api/ReportOne/PostReconcilUnPayedCheques/")]
        public async Task<IHttpActionResult> PostReconcilUnPayedCheques([FromBody] reconcilunpayment unpayeddata)
        {
            DateTime fdate = DateTime.Parse(unpayeddata.BankReconcilPaymentFDate, CultureInfo.CreateSpecificCulture("en-IN"));
            DateTime tdate = DateTime.Parse(unpayeddata.BankReconcilPaymentTDate, CultureInfo.CreateSpecificCulture("en-IN"));

            string bankid = unpayeddata.BankId;
            // Resolves the bank code the same way as the other reconciliation endpoints.
            var bankcode = db.MinorGroupMasters.Where(c => c.ID.ToString() == bankid).Select(c => c.MinorGroupCode).FirstOrDefault();

            List<PaymentDebitDetail> unpayedlist = new List<PaymentDebitDetail>();
            List<PaymentDebitDetail> paymentslist = new List<PaymentDebitDetail>();
            await Task.Run(() =>
            {
                // Mirrors the uncredited-receipts report for payments: credit rows select the
                // bank, debit detail rows are tested.
                foreach (var i in db.PaymentCreditDetails.Where(c => c.CreditToAccountId == bankcode))
                {
                    foreach (var q in db.PaymentDebitDetails)
                    {

                        var a = q.PaymentDate.Split('-');
                        int year = Convert.ToInt32(a[2]);
                        int month = Convert.ToInt32(a[1]);
                        int day = Convert.ToInt32(a[0]);
                        DateTime chequedate = new DateTime(year, month, day);
                        // MaxValue again marks a cheque that was never realised, so it is still
                        // outstanding after tdate.
                        DateTime realisationdate = DateTime.MaxValue; // never realised

                        if (q.RealisationDate != null)
                        {
                            var b = q.RealisationDate.Split('-');
                            int year1 = Convert.ToInt32(b[2]);
                            int month1 = Convert.ToInt32(b[1]);
                            int day1 = Convert.ToInt32(b[0]);
                            realisationdate = new DateTime(year1, month1, day1);
                        }

                        // Keeps cheques dated in range, with a non-empty cheque number, matching
                        // payment number, and realised after tdate or not at all.
                        if (chequedate >= fdate && chequedate <= tdate && q.ChequeNumber != "" && q.PaymentNumber == i.PaymentNumber && realisationdate > tdate)
                        {
                            paymentslist.Add(q);
                        }

                    }
                }
            });
            // A debit row repeats once for each credit row that shares its payment number.
            return Ok(paymentslist);
        }

        protected override void Dispose(bool disposing)
        {
            // The context is disposed only on explicit disposal, not during finalisation.
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
