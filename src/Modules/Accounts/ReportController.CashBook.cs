/*
 * Builds a combined cash book for a date range from three ledgers: receipts, payments and contra
 * entries, each read as a debit/credit pair of tables. Receipt and payment rows are first narrowed
 * by financial year, then kept only if their parsed date falls within the range. Each kept row is
 * copied into a shared commonvm list, with its partner row, attached file link and minor group
 * name. The endpoint returns that list sorted by date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Net.Http;
using System.Resources;
using System.Web;
using System.Web.Http;
using Microsoft.WindowsAzure.Storage.Blob;
using Newtonsoft.Json;
using Application.Dal.DataModel;
using BILLING.API.Modules.Accounts.Models;
using System.Data.Entity;
using BILLING;
using System.Globalization;
using System.Data.OleDb;
using Microsoft.WindowsAzure.Storage;
using System.Threading.Tasks;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : ApiController
    {
        /// <summary>
        /// Expects the route value as two dates joined by a comma, with the first written year
        /// first (for example "2024-02-10,2024-03-31"). Any error from parsing or from the queries
        /// reaches the catch block and is thrown again.
        /// </summary>
        [HttpGet]
        [Route("api/Report/GetCashBookReceipts/{datee}")]
        public async Task<IHttpActionResult> GetCashBookReceipts(string datee)
        {
            try
            {
                string financiallyear = "";
                // Fewer than two comma-separated parts makes dates[1] throw an
                // IndexOutOfRangeException. Both bounds are parsed with the en-IN culture, and
                // both are inclusive in every comparison below.
                string[] dates = datee.Split(',');
                DateTime fdate = DateTime.Parse(dates[0], CultureInfo.CreateSpecificCulture("en-IN"));
                DateTime tdate = DateTime.Parse(dates[1], CultureInfo.CreateSpecificCulture("en-IN"));
                // The financial year comes from the raw text of the start date, split on '-'.
                // Index 0 is read as the year and index 1 as the month, so the text must be year
                // first for this to be right.
                string[] dateenew = dates[0].Split('-');
                string dd = dateenew[2];
                int month = Convert.ToInt32(dateenew[1]);
                int year = Convert.ToInt32(dateenew[0]);


                int startMonth = 4; // financial year starts in April


                // For example, a start date of 2024-02-10 gives month 2, which is before April, so
                // the year is "2023-2024". A start date of 2024-05-01 gives "2024-2025".
                if (month < startMonth)
                {
                    financiallyear = (year - 1).ToString() + "-" + year.ToString();
                   
                }
                else
                {
                    financiallyear = year.ToString() + "-" + (year + 1).ToString();
                   
                }
                // Receipt, payment and contra rows are all collected in this one list, and it is
                // sorted only at the end.
                List<commonvm> comm = new List<commonvm>();
                
                // string.Compare is an ordinal-like text comparison of "YYYY-YYYY" strings, so
                // every receipt in the start date's financial year or any later one is loaded. The
                // exact date filter is applied per row in the loop.
                List<ReceiptCreditDetail> cashbookreceiptt = db.ReceiptCreditDetails.Where(c=>string.Compare(c.Fy, financiallyear) >= 0).ToList();
                // These opening and running balance queries for account codes 1001-A-001 to
                // 1001-A-004 are only built here and are not run at this point. The same query
                // objects are attached to every receipt row below.
                var cashCreditBalance = db.BranchTransactions.Where(c=>c.SubGroupCode == "1001-A-001").Select(c=>c.CreditBalance);
                var cashDebitBalance = db.BranchTransactions.Where(c=>c.SubGroupCode == "1001-A-001").Select(c=>c.DebitBalance);
                var cashob = db.SubHeadMasters.Where(c=>c.SubHeadCode == "1001-A-001").Select(c=>c.DrOpeningBalance);
                var fedbankCreditBalance = db.BranchTransactions.Where(c=>c.SubGroupCode == "1001-A-002").Select(c=>c.CreditBalance);
                var icicibankCreditBalance = db.BranchTransactions.Where(c=>c.SubGroupCode == "1001-A-003").Select(c=>c.CreditBalance);
                var indusbankCreditBalance = db.BranchTransactions.Where(c => c.SubGroupCode == "1001-A-004").Select(c => c.CreditBalance);
                var fedbankDebitBalance = db.BranchTransactions.Where(c => c.SubGroupCode == "1001-A-002").Select(c => c.DebitBalance);
                var icicibankDebitBalance = db.BranchTransactions.Where(c => c.SubGroupCode == "1001-A-003").Select(c => c.DebitBalance);
                var indusbankDebitBalance = db.BranchTransactions.Where(c => c.SubGroupCode == "1001-A-004").Select(c => c.DebitBalance);
                var fedbankob = db.SubHeadMasters.Where(c=>c.SubHeadCode == "1001-A-002").Select(c=>c.DrOpeningBalance);
                var icicibankob = db.SubHeadMasters.Where(c=>c.SubHeadCode == "1001-A-003").Select(c=>c.DrOpeningBalance);
                var indusbankob = db.SubHeadMasters.Where(c=>c.SubHeadCode == "1001-A-004").Select(c=>c.DrOpeningBalance);


                foreach (var item in cashbookreceiptt)
                {
                    commonvm cbr = new commonvm();
                    DateTime Receiptdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    // The row is kept only when its parsed ReceiptDate lies within fdate..tdate.
                    // Rows outside the range still go through the lookups below but are not added
                    // to the list.
                    ReceiptCreditDetail cashbookreceipt = Receiptdate >= fdate && Receiptdate <= tdate ? item : null;
                    // The date test inside this lambda uses captured local values, not columns.
                    // The match against the debit side therefore rests on ReceiptNumber and Fy,
                    // and only the first matching debit row is taken.
                    ReceiptDebitDetail cashbookreceiptdeb = await Task.Run(() => db.ReceiptDebitDetails.Where(c => Receiptdate >= fdate && Receiptdate <= tdate && c.ReceiptNumber == item.ReceiptNumber && c.Fy == item.Fy).Select(c => c).FirstOrDefault());
                    string recint = item.ReceiptNumber.ToString();
                    // The file link and file name are found by the receipt number as text, in two
                    // separate queries. Either one is null when no folder row exists.
                    string reciept = db.recieptfolderdetails.Where(c=>c.Recieptnumber == recint).Select(c=>c.FileBlobLink).FirstOrDefault();
                    string recieptname = db.recieptfolderdetails.Where(c=>c.Recieptnumber == recint).Select(c=>c.FileName).FirstOrDefault();
                    if (cashbookreceipt != null)
                    {
                        
                        // The credit account code is cut to its first two dash-separated parts,
                        // for example "1001-A-001" becomes "1001-A". A code with fewer than two
                        // dashes-separated parts throws here.
                        string[] subgrpcode = cashbookreceipt.CreditToAccountId.Split('-');
                        var minorgrpcode = subgrpcode[0] + "-" + subgrpcode[1];
                        // The match is a substring test, so the first minor group whose code
                        // contains the prefix is used.
                        var minorhead = db.MinorGroupMasters.Where(c => c.MinorGroupCode.Contains(minorgrpcode)).Select(c => c.MinorGroup).FirstOrDefault();
                        // The date is parsed again and turned into a short date string using the
                        // server's current culture. The sort key uses the DateTime value instead.
                        DateTime RDate = DateTime.Parse(cashbookreceipt.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                        string dateee = RDate.ToShortDateString();
                        cbr.ReceiptDate = dateee;
                        cbr.ReceiptNumber = cashbookreceipt.ReceiptNumber;
                        cbr.RecCreditToAccountId = cashbookreceipt.CreditToAccountId;
                        cbr.RecCreditToAccountName = cashbookreceipt.CreditToAccountName;
                        cbr.RecDebitByAccountName = cashbookreceiptdeb?.DebitByAccountName;
                        cbr.RecDebitByAccountId = cashbookreceiptdeb?.DebitByAccountId;
                        cbr.RecCreditAmount = cashbookreceipt.CreditAmount;
                        cbr.CreditAccountCurrentBalance = cashbookreceipt.CreditAccountCurrentBalance;
                        cbr.ChequeNumber = cashbookreceipt.ChequeNumber;
                        cbr.DDNumber = cashbookreceipt.DDNumber;
                        cbr.Narration = cashbookreceipt.Narration;
                        cbr.address = cashbookreceipt.address;
                        cbr.adharnum = cashbookreceipt.adharnum;
                        cbr.areapin = cashbookreceipt.areapin;
                        cbr.mobnum = cashbookreceipt.mobnum;
                        cbr.pannum = cashbookreceipt.pannum;
                        cbr.name = cashbookreceipt.name;
                        cbr.email = cashbookreceipt.email;
                        cbr.modeofpayment = cashbookreceipt.modeofpayment;
                        // sortdate holds the real DateTime, so the final ordering does not depend
                        // on how the display strings are formatted.
                        cbr.sortdate = Receiptdate;
                        cbr.Reciept = reciept;
                        cbr.RecieptName = recieptname;
                        cbr.RemittanceDate = cashbookreceipt.RemittanceDate;
                        // Only receipt rows carry the balance queries. Payment and contra rows
                        // leave these properties unset.
                        cbr.cashopeningBalance = cashob;
                        cbr.cashCreditBalance = cashCreditBalance;
                        cbr.cashDebitBalance = cashDebitBalance;
                        cbr.fedbankopeningBalance = fedbankob;
                        cbr.icicibankopeningBalance = icicibankob;
                        cbr.indusbankopeningBalance = indusbankob;
                        cbr.fedbankCreditBalance = fedbankCreditBalance;
                        cbr.icicibankCreditBalance = icicibankCreditBalance;
                        cbr.indusbankCreditBalance = indusbankCreditBalance;
                        cbr.fedbankDebitBalance = fedbankDebitBalance;
                        cbr.icicibankDebitBalance = icicibankDebitBalance;
                        cbr.indusbankDebitBalance = indusbankDebitBalance;
                        cbr.minorGroupCode = minorhead;
                        comm.Add(cbr);
                    }

                }

                // Payments use the same financial year lower bound and the same per-row date test
                // as receipts.
                List<PaymentDebitDetail> cashbookpaymentt = db.PaymentDebitDetails.Where(c => string.Compare(c.Fy, financiallyear) >= 0).ToList();
                foreach (var items in cashbookpaymentt)
                {
                    commonvm cbp = new commonvm();
                    DateTime Paymentdate = DateTime.Parse(items.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    var cashbookpymnt = Paymentdate >= fdate && Paymentdate <= tdate ? items : null;
                    // As with receipts, the date condition here uses captured values. The credit
                    // side is matched on PaymentNumber and Fy.
                    PaymentCreditDetail cashbookpymntcred = await Task.Run(() => db.PaymentCreditDetails.Where(c => Paymentdate >= fdate && Paymentdate <= tdate && c.PaymentNumber == items.PaymentNumber && c.Fy == items.Fy).Select(c => c).FirstOrDefault());
                    string payint = items.PaymentNumber.ToString();
                    string voucher = db.paymentfolderdetails.Where(c=>c.Paymentnumber == payint ).Select(c=>c.FileBlobLink).FirstOrDefault();
                    string vouchername = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileName).FirstOrDefault();
                    if (cashbookpymnt != null)
                    {
                        
                        var minorhead = db.SubHeadMasters.Where(c => c.SubHeadCode == cashbookpymnt.DebitByAccountId).Select(c => c.MinorHeadCode).FirstOrDefault();
                        // The same two-part prefix is used as for receipts, taken from the debit
                        // account this time. The result goes into minorGroupCode.
                        string[] subgrpcode = cashbookpymnt.DebitByAccountId.Split('-');
                        var minorgrpcode = subgrpcode[0] + "-" + subgrpcode[1];
                        var minorhead2 = db.MinorGroupMasters.Where(c=>c.MinorGroupCode.Contains(minorgrpcode) ).Select(c => c.MinorGroup).FirstOrDefault();
                        DateTime pdatee = DateTime.Parse(cashbookpymnt.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                        cbp.PaymentDate = pdatee.ToShortDateString();
                        cbp.PaymentNumber = cashbookpymnt.PaymentNumber;
                        cbp.PayDebitByAccountId = cashbookpymnt.DebitByAccountId;
                        cbp.PayDebitByAccountName = cashbookpymnt.DebitByAccountName;
                        cbp.PayCreditToAccountName = cashbookpymntcred?.CreditToAccountName;
                        cbp.PayCreditToAccountId = cashbookpymntcred?.CreditToAccountId;
                        cbp.PayDebitAmount = cashbookpymnt.DebitAmount;
                        cbp.DebitAccountCurrentBalance = cashbookpymnt.DebitAccountCurrentBalance;
                        cbp.ChequeNumber = cashbookpymnt.ChequeNumber;
                        cbp.DDNumber = cashbookpymnt.DDNumber;
                        cbp.Narration = cashbookpymnt.Narration;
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
                        cbp.minorGroupCode = minorhead2;
                        comm.Add(cbp);
                    }

                }
                // Contra entries are loaded with no financial year filter, so every row in the
                // table is read before the date test.
                List<ContraEntryDebitDetail> contraData = db.ContraEntryDebitDetails.ToList();
                foreach (var items in contraData)
                {
                    commonvm cbp = new commonvm();

                    // Contra dates are already DateTime values, so they are compared directly with
                    // no culture parsing.
                    var contradeb = items.ContraEntryDate >= fdate && items.ContraEntryDate <= tdate ? items : null;
                    // Unlike the lookups above, this date test runs on the credit row's own
                    // column, together with the entry number. The first matching credit row is
                    // taken.
                    var contracred = await Task.Run(() => db.ContraEntryCreditDetails.Where(c => c.ContraEntryDate >= fdate && c.ContraEntryDate <= tdate && c.ContraEntryNumber == items.ContraEntryNumber).Select(c => c).FirstOrDefault());
                    string conint = items.ContraEntryNumber.ToString();
                    if (contradeb != null)
                    {
                        var minorhead = db.MinorGroupMasters.Where(c => c.MinorGroupCode.Contains(contradeb.DebitByAccountId)).Select(c => c.MinorGroup).FirstOrDefault();
                        // The debit account id is read as an integer key into SubHeadMasters.ID. A
                        // value that is not numeric makes Convert.ToInt32 throw.
                        int debitaccountid = Convert.ToInt32(contradeb.DebitByAccountId);
                        var subgrpcode = db.SubHeadMasters.Where(c => c.ID == debitaccountid).Select(c => c.SubHeadCode).FirstOrDefault();
                        // When no sub head is found, "-" splits into two empty parts, so the index
                        // below stays in range. The minor group lookup is then skipped and left as
                        // null.
                        string[] subgrpcode1 = (subgrpcode ?? "-").Split('-');
                        var minorgrpcode = subgrpcode1[0] + "-" + subgrpcode1[1];
                        var minorhead2 = subgrpcode == null ? null : db.MinorGroupMasters.Where(c => c.MinorGroupCode.Contains(minorgrpcode)).Select(c => c.MinorGroup).FirstOrDefault();
                        // The display date is the part of DateTime.ToString() before the first
                        // space, which depends on the current culture's format.
                        string pdatee = contradeb.ContraEntryDate.ToString();
                        string[] revdate = pdatee.Split(' ');
                        string newdate = revdate[0];
                        cbp.ContraEntryDate = newdate;
                        cbp.ContraEntryNumber = contradeb.ContraEntryNumber;
                        cbp.PayDebitByAccountId = contradeb.DebitByAccountId;
                        cbp.PayDebitByAccountName = contradeb.DebitByAccountName;
                        cbp.PayCreditToAccountName = contracred?.CreditToAccountName;
                        cbp.PayDebitAmount = contradeb.DebitAmount;
                        cbp.PayCreditAmount = contracred?.CreditAmount;
                        cbp.DebitAccountCurrentBalance = contradeb.DebitAccountCurrentBalance;
                        cbp.Narration = contradeb.Narration;
                        cbp.sortdate = contradeb.ContraEntryDate;
                        // Only contra rows get this marker. Receipt and payment rows leave
                        // VoucherType unset, so consumers can tell the three kinds apart by which
                        // date and number fields are filled.
                        cbp.VoucherType = "C";
                        cbp.address = contradeb.address;
                        cbp.adharnum = contradeb.adharnum;
                        cbp.areapin = contradeb.areapin;
                        cbp.mobnum = contradeb.mobnum;
                        cbp.pannum = contradeb.pannum;
                        cbp.name = contradeb.name;
                        cbp.email = contradeb.email;
                        cbp.towardsCon = contradeb.payingfor;
                        cbp.minorGroupCode = minorhead2;
                        comm.Add(cbp);
                    }

                }
                // OrderBy is a stable sort. Rows with equal sortdate keep their insertion order,
                // so receipts come before payments, and payments before contras, on the same date
                // and time.
                var cashbookpymt1 = await Task.Run(() => comm.ToList().OrderBy(s => s.sortdate).Select(s => s).ToList());
                return Ok(cashbookpymt1);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
