/*
 * Works out a bank account's opening balance as of a given date by summing six kinds of ledger
 * rows dated strictly before it. Receipt debits, contra debits and payment debits on the account
 * are added. Payment credits, contra credits and receipt credits are subtracted. Four of the row
 * sets are matched on the bank head code. The contra rows are matched on that head's sub-head ID
 * instead. The single nullable decimal result is returned to the caller.
 */
using Application.Dal.DataModel;
using BILLING.API.Modules.Accounts.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.UI;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : ApiController
    {
        /// <summary>
        /// The datee segment is comma separated: its first part is the cut-off date and its third
        /// part is the bank head code.
        /// </summary>
        [HttpGet]
        [Route("api/Report/getPrevRecandPayBank/{datee}")]
        public async Task<IHttpActionResult> getPrevRecandPayBank(string datee) // bank
        {
            try
            {
                // Input with fewer than three parts throws IndexOutOfRangeException here, which
                // the catch rethrows.
                var dates = datee.Split(',');
                var bankhead = dates[2];
                // The en-IN culture reads the day before the month, so "05/03/2024" means 5 March.
                var fdate = DateTime.Parse(dates[0], CultureInfo.CreateSpecificCulture("en-IN"));
                // Every row for the account is loaded and then filtered in memory, because
                // ReceiptDate is a string that must be parsed row by row.
                List<ReceiptDebitDetail> bankbookreceiptt = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == bankhead).ToList();

                decimal? obbanktotalrec = 0;
                foreach (var item in bankbookreceiptt)
                {
                    var Receiptdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    // The strict comparison leaves out entries dated on the cut-off day itself.
                    if (Receiptdate < fdate)
                    {
                        // The totals are nullable, so a single null amount makes this total null,
                        // and the final result becomes null too.
                        obbanktotalrec = obbanktotalrec + item.DebitAmount;
                    }
                }

                List<PaymentCreditDetail> bankbookpayment = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == bankhead).ToList();

                decimal? obbanktotalpay = 0;
                foreach (var item in bankbookpayment)
                {
                    var paymentdate = DateTime.Parse(item.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    if (paymentdate < fdate)
                    {
                        obbanktotalpay = obbanktotalpay + item.CreditAmount;
                    }
                }

                List<ReceiptCreditDetail> bankbookreccr = db.ReceiptCreditDetails.Where(c => c.CreditToAccountId == bankhead).ToList();

                decimal? bankbookreccrt = 0;
                foreach (var item in bankbookreccr)
                {
                    var recdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    if (recdate < fdate)
                    {
                        bankbookreccrt = bankbookreccrt + item.CreditAmount;
                    }
                }


                List<PaymentDebitDetail> bankbookpaymentdeb = db.PaymentDebitDetails.Where(c => c.DebitByAccountId == bankhead).ToList();

                decimal? obbanktotalpaydeb = 0;
                foreach (var item in bankbookpaymentdeb)
                {
                    var paymentdate = DateTime.Parse(item.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    if (paymentdate < fdate)
                    {
                        obbanktotalpaydeb = obbanktotalpaydeb + item.DebitAmount;
                    }
                }


                // Contra rows reference the sub-head ID rather than its code, so the ID is looked
                // up and turned into a string to match CreditToAccountId.
                string subheadid = db.SubHeadMasters.Where(c => c.SubHeadCode == bankhead).Select(c => c.ID).FirstOrDefault().ToString();
                List<ContraEntryCreditDetail> contrapayment = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == subheadid).ToList();
                decimal? obbanktotalcon = 0;
                foreach (var item in contrapayment)
                {
                    var contradate = item.ContraEntryDate;
                    // ContraEntryDate is compared directly, without any string parsing.
                    if (contradate < fdate)
                    {
                        obbanktotalcon = obbanktotalcon + item.CreditAmount;
                    }
                }
                List<ContraEntryDebitDetail> contrapaymentdeb = db.ContraEntryDebitDetails.Where(c => c.DebitByAccountId == subheadid).ToList();
                decimal? obbanktotalcondeb = 0;
                foreach (var item in contrapaymentdeb)
                {
                    var contradate = item.ContraEntryDate;
                    if (contradate < fdate)
                    {
                        obbanktotalcondeb = obbanktotalcondeb + item.DebitAmount;
                    }
                }


                // For example, receipts 1000, payments 300, contra credit 200, contra debit 50,
                // receipt credit 100 and payment debit 20 give 1000-300-200+50-100+20 = 470.
                var receiptdbbank = obbanktotalrec - obbanktotalpay;
                var receiptdbbankamt = receiptdbbank - obbanktotalcon;
                var calc = receiptdbbankamt + obbanktotalcondeb;
                var calculatedValue = calc - bankbookreccrt + obbanktotalpaydeb;
                return Ok(calculatedValue);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
