/*
 * Two GET endpoints that work out an opening balance from the entries dated strictly before a
 * given date. Each endpoint loads every matching ledger row for one account, parses each row's
 * text date and sums the amounts that fall earlier. The first endpoint uses a fixed account id and
 * combines three tables. The second looks up an account code from a sub-head ID and combines two
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

using System.Threading.Tasks;
using BILLING.API.Modules.Accounts.Models;
using Application.Dal.DataModel;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : ApiController
    {
        /// <summary>
        /// Returns the total of receipt debits, minus payment credits, plus payment debits for the
        /// fixed account id, counting only entries before the date.
        /// </summary>
        [HttpGet]
        [Route("api/Report/getPrevRecandPayCash/{datee}")]
        public async Task<IHttpActionResult> getPrevRecandPayCash(string datee)
        {
            try
            {
                // Only the first comma-separated part is used here, so any extra parts in the
                // route value are ignored.
                string[] dates = datee.Split(new char[] { ',' });
                // The en-IN culture reads dates in day, month, year order, and the row dates below
                // are parsed the same way so that the comparisons match.
                DateTime fdate = DateTime.Parse(dates[0], System.Globalization.CultureInfo
                               .CreateSpecificCulture("en-IN"));

                #region Opening balance
                #region Amount received closing

                List<ReceiptDebitDetail> cashbookreceiptt = new List<ReceiptDebitDetail>();
                // Every row for the account is loaded, and the date filter runs in memory because
                // the dates are stored as strings.
                cashbookreceiptt = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == "1001-A-001").ToList();

                decimal? obcashtotalrec = 0;

                foreach (var item in cashbookreceiptt)
                {
                    DateTime Receiptdate = DateTime.Parse(item.ReceiptDate, System.Globalization.CultureInfo
                               .CreateSpecificCulture("en-IN"));
                    // The comparison is strict, so entries dated exactly on the given date are
                    // left out of the opening balance.
                    if (Receiptdate < fdate)
                    {

                        // This is lifted nullable addition, so a null on either side makes the
                        // total null, and it stays null for the rest of the loop.
                        obcashtotalrec = (obcashtotalrec) + (item.DebitAmount);
                    }
                }
                #endregion

                #region Amount Paid closing

                List<PaymentCreditDetail> cashbookpayment = new List<PaymentCreditDetail>();
                cashbookpayment = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == "1001-A-001").ToList();

                decimal? obcashtotalpay = 0;

                foreach (var item in cashbookpayment)
                {
                    DateTime paymentdate = DateTime.Parse(item.PaymentDate, System.Globalization.CultureInfo
                               .CreateSpecificCulture("en-IN"));
                    if (paymentdate < fdate)
                    {
                        obcashtotalpay = (obcashtotalpay) + (item.CreditAmount);
                    }
                }
                #endregion

                #region Amount paid
                List<PaymentDebitDetail> cashbookpaymentdeb = new List<PaymentDebitDetail>();
                cashbookpaymentdeb = db.PaymentDebitDetails.Where(c => c.DebitByAccountId == "1001-A-001").ToList();

                decimal? obcashtotalpaydeb = 0;

                foreach (var item in cashbookpaymentdeb)
                {
                    DateTime paymentdate = DateTime.Parse(item.PaymentDate, System.Globalization.CultureInfo
                               .CreateSpecificCulture("en-IN"));
                    if (paymentdate < fdate)
                    {
                        obcashtotalpaydeb = (obcashtotalpaydeb) + (item.DebitAmount);
                    }
                }
                #endregion

                // For example, receipts of 500, credits of 200 and debits of 50 give (500 - 200) +
                // 50 = 350.
                decimal? calculatedValue = (obcashtotalrec - obcashtotalpay) + obcashtotalpaydeb;

                #endregion

                // A null total is passed through as it is rather than being turned into zero.
                return Ok(calculatedValue);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Works like the first endpoint, but for the account whose code belongs to a sub-head, and
        /// it uses only receipt debits minus payment credits.
        /// </summary>
        [HttpGet]
        [Route("api/Report/getPrevRecandPayCashforledger/{datee}")]
        public async Task<IHttpActionResult> getPrevRecandPayCashforledger(string datee)
        {
            try
            {
                // The route value must hold a date, a comma, then a numeric sub-head ID.
                string[] dates = datee.Split(new char[] { ',' });
                DateTime fdate = DateTime.Parse(dates[0], System.Globalization.CultureInfo
                               .CreateSpecificCulture("en-IN"));
                // A missing second part throws IndexOutOfRangeException, and a non-numeric one
                // throws FormatException, and both reach the catch block.
                int subcode = Convert.ToInt32(dates[1]);
                // The sub-head code is the account id that the ledger tables are filtered by.
                string subheadcode = db.SubHeadMasters.Where(c=>c.ID==subcode).Select(c => c.SubHeadCode).FirstOrDefault();
                decimal? ob = db.SubHeadMasters.Where(c => c.ID == subcode).Select(c => c.DrOpeningBalance).FirstOrDefault();

                #region Opening balance
                #region Amount received closing

                List<ReceiptDebitDetail> cashbookreceiptt = new List<ReceiptDebitDetail>();
                cashbookreceiptt = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == subheadcode).ToList();

                decimal? obcashtotalrec = 0;

                foreach (var item in cashbookreceiptt)
                {
                    DateTime Receiptdate = DateTime.Parse(item.ReceiptDate, System.Globalization.CultureInfo
                               .CreateSpecificCulture("en-IN"));
                    if (Receiptdate < fdate)
                    {

                        obcashtotalrec = (obcashtotalrec) + (item.DebitAmount);
                    }
                }
                #endregion

                #region Amount Paid closing

                List<PaymentCreditDetail> cashbookpayment = new List<PaymentCreditDetail>();
                cashbookpayment = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == subheadcode).ToList();

                decimal? obcashtotalpay = 0;

                foreach (var item in cashbookpayment)
                {
                    DateTime paymentdate = DateTime.Parse(item.PaymentDate, System.Globalization.CultureInfo
                               .CreateSpecificCulture("en-IN"));
                    if (paymentdate < fdate)
                    {
                        obcashtotalpay = (obcashtotalpay) + (item.CreditAmount);
                    }
                }
               

                // Payment debits are not counted here, so receipts of 500 and credits of 200 give
                // 300.
                decimal? calculatedValue = (obcashtotalrec - obcashtotalpay);

                #endregion
                #endregion
                return Ok(calculatedValue);
            }
            catch (Exception e)
            {
                throw e;
            }

        }
    }
}
