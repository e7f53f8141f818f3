/*
 * Builds a bank reconciliation payment list for one bank sub-head over a date range by merging
 * payment vouchers and contra entries into one list of commonvm rows. The route value carries the
 * from date, the to date and the sub-head code as one comma-separated string. Payment rows start
 * from credit details whose credit account matches the sub-head and are filled from the matching
 * debit detail. Contra rows are found the same way through the sub-head's ID. Every row carries
 * the same bank balance sequences, and the merged list is sorted by date before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BILLING.API.Modules.Accounts.Models;
using Application.Dal.DataModel;
using System.Threading.Tasks;
using System.Web.Http;
using System.Globalization;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : ApiController
    {
#region CashBook Payment Report
        /// <summary>
        /// To get Cashbook Payment Records
        /// </summary>
        [HttpGet]
        [Route("api/Report/GetbankreconiliationDataPay/{datee}")]
        public async Task<IHttpActionResult> GetbankreconiliationDataPay(string datee)
        {
            try
            {
                // Expects at least three comma-separated parts, such as
                // "fromDate,toDate,1001-A-002"; fewer parts make the indexing below throw.
                string[] dates = datee.Split(',');
                string subhead = dates[2];
                string subheadCode = "";
                // Only "1001-A-002" is kept as given, and any other code maps to "1001-A-003" for
                // the payment lookup. The contra, balance and opening-balance lookups below still
                // use the raw sub-head.
                if (subhead == "1001-A-002")
                {
                    subheadCode = "1001-A-002";
                }
                else
                {
                    subheadCode = "1001-A-003";
                }
                // The en-IN culture reads dates day-first, and a string it cannot parse throws
                // FormatException, which reaches the catch block.
                DateTime fdate = DateTime.Parse(dates[0], CultureInfo.CreateSpecificCulture("en-IN"));
                DateTime tdate = DateTime.Parse(dates[1], CultureInfo.CreateSpecificCulture("en-IN"));
                List<commonvm> comm = new List<commonvm>();
                List<PaymentCreditDetail> cashbookpaymentt = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == subheadCode).ToList();
                // Contra credit details store the sub-head's ID as text rather than its code, so
                // the ID is looked up and converted to a string before the comparison.
                string subheadId = Convert.ToString(db.SubHeadMasters.Where(c => c.SubHeadCode == subhead).Select(c => c.ID).FirstOrDefault());
                List<ContraEntryCreditDetail> cashbookpaymenttContrs = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == subheadId).ToList();
                //for bank credit and debitbalance by amount
                var bankCreditBalance = db.BranchTransactions.Where(c => c.SubGroupCode == subhead).Select(c => c.CreditBalance);
                // These balance sequences depend only on the sub-head, and the same sequences are
                // attached unchanged to every returned row.
                var bankDebitBalance = db.BranchTransactions.Where(c => c.SubGroupCode == subhead).Select(c => c.DebitBalance);
                var bankob = db.SubHeadMasters.Where(c => c.SubHeadCode == subhead).Select(c => c.DrOpeningBalance);
                foreach (var items in cashbookpaymentt)
                {
                    commonvm cbp = new commonvm();
                    // Payment dates are stored as text, so each credit row's date is parsed with
                    // the same day-first culture as the range bounds.
                    DateTime Paymentdate = DateTime.Parse(items.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    // The date condition compares the local Paymentdate rather than a column, so
                    // it has one value per row. If the credit row's date is in range, the query
                    // matches on PaymentNumber alone; otherwise it returns null.
                    var cashbookpymnt = await Task.Run(() => db.PaymentDebitDetails.Where(c => Paymentdate >= fdate && Paymentdate <= tdate && c.PaymentNumber == items.PaymentNumber).Select(c => c).FirstOrDefault());
                    var cashbookpymntcred = await Task.Run(() => db.PaymentCreditDetails.Where(c => Paymentdate >= fdate && Paymentdate <= tdate && c.PaymentNumber == items.PaymentNumber).Select(c => c).FirstOrDefault());
                    string payint = items.PaymentNumber.ToString();
                    // The voucher link and file name come from the first folder row whose number
                    // equals the payment number as text. Both stay null when no file is stored.
                    string voucher = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileBlobLink).FirstOrDefault();
                    string vouchername = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileName).FirstOrDefault();

                    // The debit lookup returns null for payments dated outside the range, so this
                    // check is what drops them from the report.
                    if (cashbookpymnt != null)
                    {
                        DateTime pdatee = DateTime.Parse(cashbookpymnt.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                        // Parsing and reformatting turns the stored text into a short date string
                        // in the server's current culture.
                        cbp.PaymentDate = pdatee.ToShortDateString();
                        cbp.PaymentNumber = cashbookpymnt.PaymentNumber;
                        cbp.PayDebitByAccountId = cashbookpymnt.DebitByAccountId;
                        cbp.PayDebitByAccountName = cashbookpymnt.DebitByAccountName;
                        cbp.PayCreditToAccountName = cashbookpymntcred.CreditToAccountName;
                        cbp.PayDebitAmount = cashbookpymnt.DebitAmount;
                        cbp.DebitAccountCurrentBalance = cashbookpymnt.DebitAccountCurrentBalance;
                        cbp.ChequeNumber = cashbookpymnt.ChequeNumber;
                        cbp.DDNumber = cashbookpymnt.DDNumber;
                        cbp.Narration = cashbookpymnt.Narration;
                        // The sort key keeps the full DateTime, so the final ordering does not
                        // depend on how the display string is formatted.
                        cbp.sortdate = Paymentdate;
                        cbp.address = cashbookpymnt.address;
                        cbp.adharnum = cashbookpymnt.adharnum;
                        cbp.areapin = cashbookpymnt.areapin;
                        cbp.mobnum = cashbookpymnt.mobnum;
                        cbp.pannum = cashbookpymnt.pannum;
                        cbp.name = cashbookpymnt.name;
                        cbp.email = cashbookpymnt.email;
                        cbp.modeofpayment = cashbookpymnt.modeofpayment;
                        cbp.deductionamount = cashbookpymnt.deductionamount;
                        cbp.Voucher = voucher;
                        cbp.VoucherName = vouchername;
                        cbp.RemittanceDate = cashbookpymnt.RemittanceDate;
                        cbp.bankCreditBalance = bankCreditBalance;
                        cbp.bankDebitBalance = bankDebitBalance;
                        cbp.bankopeningBalance = bankob;
                        comm.Add(cbp);
                    }
                }
                foreach (var items in cashbookpaymenttContrs)
                {
                    commonvm cbp = new commonvm();
                    // Contra tables hold ContraEntryDate as a DateTime, so here the range check is
                    // applied to the column itself.
                    var cashbookpymntCon = await Task.Run(() => db.ContraEntryDebitDetails.Where(c => c.ContraEntryDate >= fdate && c.ContraEntryDate <= tdate && c.ContraEntryNumber == items.ContraEntryNumber).Select(c => c).FirstOrDefault());
                    var cashbookpymntcredCon = await Task.Run(() => db.ContraEntryCreditDetails.Where(c => c.ContraEntryDate >= fdate && c.ContraEntryDate <= tdate && c.ContraEntryNumber == items.ContraEntryNumber).Select(c => c).FirstOrDefault());
                    if (cashbookpymntCon != null)
                    {
                        cbp.PaymentDate = cashbookpymntCon.ContraEntryDate.ToString();
                        cbp.PaymentNumber = cashbookpymntCon.ContraEntryNumber;
                        cbp.PayDebitByAccountId = cashbookpymntCon.DebitByAccountId;
                        cbp.PayDebitByAccountName = cashbookpymntCon.DebitByAccountName;
                        // The null-conditional leaves the credit account name null when no credit
                        // row matches within the range.
                        cbp.PayCreditToAccountName = cashbookpymntcredCon?.CreditToAccountName;
                        cbp.PayDebitAmount = cashbookpymntCon.DebitAmount;
                        cbp.DebitAccountCurrentBalance = cashbookpymntCon.DebitAccountCurrentBalance;
                        cbp.Narration = cashbookpymntCon.Narration;
                        // The sort date comes from the outer contra credit row rather than from
                        // the debit row found above.
                        cbp.sortdate = items.ContraEntryDate;
                        cbp.address = cashbookpymntCon.address;
                        cbp.adharnum = cashbookpymntCon.adharnum;
                        cbp.areapin = cashbookpymntCon.areapin;
                        cbp.mobnum = cashbookpymntCon.mobnum;
                        cbp.pannum = cashbookpymntCon.pannum;
                        cbp.name = cashbookpymntCon.name;
                        cbp.email = cashbookpymntCon.email;
                        cbp.modeofpayment = cashbookpymntCon.modeofpayment;
                        cbp.bankCreditBalance = bankCreditBalance;
                        cbp.bankDebitBalance = bankDebitBalance;
                        cbp.bankopeningBalance = bankob;
                        comm.Add(cbp);
                    }
                }
                // OrderBy is a stable sort, so rows with equal dates keep their insertion order:
                // payments come before contra entries.
                var cashbookpymtdata = await Task.Run(() => comm.OrderBy(s => s.sortdate).ToList());
                return Ok(cashbookpymtdata);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        #endregion
    }
}
