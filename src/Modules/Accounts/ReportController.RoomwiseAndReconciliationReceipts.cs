/*
 * Builds date-filtered ledger listings from receipt and payment detail tables for two GET
 * endpoints. Each endpoint reads a comma-separated route value holding a from date, a to date and,
 * for the second endpoint, an account code. It loads candidate rows and keeps those whose own date
 * falls inside the inclusive range. For each kept row it looks up the matching opposite-side
 * detail and the attached file link and name by document number, then flattens everything into
 * commonvm rows. The combined rows are sorted by their parsed date before they are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using Application.Dal.DataModel;
using System.Data;
using BILLING.API.Modules.Accounts.Models;
using System.Threading.Tasks;
using System.Globalization;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : ApiController
    {
        #region GetCashBookReport
        /// <summary>
        /// Returns receipts credited to, and payments debited by, any account whose id contains
        /// "1301-B" within the date range, merged into one list ordered by date. The route value
        /// must be "from,to", for example "01-04-2023,30-04-2023".
        /// </summary>
        [HttpGet]
        [Route("api/Report/getOnlyRoomwise/{datee}")]
        public async Task<IHttpActionResult> getOnlyRoomwise(string datee)
        {
            try
            {
                // With fewer than two comma-separated parts, dates[1] throws
                // IndexOutOfRangeException, which propagates out of the catch.
                string[] dates = datee.Split(',');

                // The en-IN culture reads numeric dates day first, so "05-04-2023" becomes 5
                // April, not 4 May.
                DateTime fdate = DateTime.Parse(dates[0], CultureInfo.CreateSpecificCulture("en-IN"));
                DateTime tdate = DateTime.Parse(dates[1], CultureInfo.CreateSpecificCulture("en-IN"));
                List<commonvm> comm = new List<commonvm>();

                // Contains does a substring match, so any account id with "1301-B" anywhere in it
                // qualifies; the date filter is applied afterwards in memory.
                List<ReceiptCreditDetail> cashbookreceiptt = db.ReceiptCreditDetails.Where(c => c.CreditToAccountId.Contains("1301-B")).ToList();

                foreach (var item in cashbookreceiptt)
                {
                    commonvm cbr = new commonvm();
                    DateTime Receiptdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    // Both bounds are inclusive, so a receipt dated exactly on the to date is
                    // kept; outside the range this is null and the row is skipped below.
                    ReceiptCreditDetail cashbookreceipt = Receiptdate >= fdate && Receiptdate <= tdate ? item : null;

                    // The date test uses the receipt date parsed above, so in range the lookup is
                    // just by receipt number and out of range it returns null; null is handled by
                    // ?. further down.
                    ReceiptDebitDetail cashbookreceiptdeb = await Task.Run(() => db.ReceiptDebitDetails.Where(c => (Receiptdate >= fdate && Receiptdate <= tdate) && c.ReceiptNumber == item.ReceiptNumber).Select(c => c).FirstOrDefault());
                    string recint = item.ReceiptNumber.ToString();
                    // Two separate queries fetch the file link and the file name from the first
                    // folder record for this receipt number; both are null when no file is
                    // recorded.
                    string reciept = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileBlobLink).FirstOrDefault();
                    string recieptname = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileName).FirstOrDefault();
                    // Only in-range receipts produce a row; the lookups above still run for
                    // out-of-range ones.
                    if (cashbookreceipt != null)
                    {
                        DateTime RDate = DateTime.Parse(cashbookreceipt.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                        string dateee = Convert.ToString(RDate.ToShortDateString());
                        cbr.ReceiptDate = dateee;
                        cbr.ReceiptNumber = cashbookreceipt.ReceiptNumber;
                        cbr.RecCreditToAccountId = cashbookreceipt.CreditToAccountId;
                        cbr.RecCreditToAccountName = cashbookreceipt.CreditToAccountName;
                        cbr.RecDebitByAccountName = cashbookreceiptdeb?.DebitByAccountName;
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
                        // sortdate carries the full parsed DateTime, while ReceiptDate holds only
                        // a short-date string, so ordering uses this field rather than the text.
                        cbr.sortdate = Receiptdate;
                        cbr.Reciept = reciept;
                        cbr.RecieptName = recieptname;
                        cbr.RemittanceDate = cashbookreceipt.RemittanceDate;

                        comm.Add(cbr);
                    }
                }

                List<CashbookPayment> cashbookpymt = new List<CashbookPayment>();
                // Payments are matched on the debit side, mirroring receipts matched on the credit
                // side, and their rows are added to the same comm list.
                List<PaymentDebitDetail> cashbookpaymentt = db.PaymentDebitDetails.Where(c => c.DebitByAccountId.Contains("1301-B")).ToList();

                foreach (var items in cashbookpaymentt)

                {
                    commonvm cbp = new commonvm();

                    DateTime Paymentdate = DateTime.Parse(items.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));

                    // Same inclusive range test as for receipts: a payment dated on fdate or tdate
                    // is kept.
                    PaymentDebitDetail cashbookpymnt = Paymentdate >= fdate && Paymentdate <= tdate ? items : null;
                    // Finds the credit half of the payment by number to supply the counterpart
                    // account name; null leaves PayCreditToAccountName null.
                    PaymentCreditDetail cashbookpymntcred = await Task.Run(() => db.PaymentCreditDetails.Where(c => (Paymentdate >= fdate && Paymentdate <= tdate) && c.PaymentNumber == items.PaymentNumber).Select(c => c).FirstOrDefault());
                    string payint = items.PaymentNumber.ToString();
                    // The file link and file name come from the first folder record whose
                    // Paymentnumber equals the payment number as a string.
                    string voucher = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileBlobLink).FirstOrDefault();
                    string vouchername = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileName).FirstOrDefault();
                    // Payment rows fill the Pay*, Debit* and Voucher fields and leave the receipt
                    // fields unset, so consumers tell the two kinds apart by which fields are
                    // filled.
                    if (cashbookpymnt != null)
                    {
                        DateTime pdatee = DateTime.Parse(cashbookpymnt.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                        cbp.PaymentDate = pdatee.ToShortDateString();
                        cbp.PaymentNumber = cashbookpymnt.PaymentNumber;
                        cbp.PayDebitByAccountId = cashbookpymnt.DebitByAccountId;
                        cbp.PayDebitByAccountName = cashbookpymnt.DebitByAccountName;
                        cbp.PayCreditToAccountName = cashbookpymntcred?.CreditToAccountName;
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
                        comm.Add(cbp);

                    }
                }

                // OrderBy is a stable sort, so receipts and payments with the same sortdate keep
                // their insertion order: receipts first, then payments.
                List<commonvm> cashbookpymt1 = await Task.Run(() => comm.OrderBy(s => s.sortdate).ToList());
                return Ok(cashbookpymt1);
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        #endregion

        /// <summary>
        /// Returns receipts whose debit side is the given account within the date range, ordered by
        /// date. The route value must be "from,to,code".
        /// </summary>
        [HttpGet]
        [Route("api/Report/GetbankreconiliationDataRec/{datee}")]
        public async Task<IHttpActionResult> GetbankreconiliationDataRec(string datee)
        {
            try
            {
                string[] dates = datee.Split(',');

                // The third part is compared for exact equality with DebitByAccountId, unlike the
                // substring match used by getOnlyRoomwise.
                string subheadCode = dates[2];
                DateTime fdate = DateTime.Parse(dates[0], CultureInfo.CreateSpecificCulture("en-IN"));
                DateTime tdate = DateTime.Parse(dates[1], CultureInfo.CreateSpecificCulture("en-IN"));
                List<commonvm> comm = new List<commonvm>();

                // Starts from debit rows for the account and then looks up each matching credit
                // row, the reverse of the direction in getOnlyRoomwise.
                List<ReceiptDebitDetail> cashbookreceiptt = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == subheadCode).ToList();
                foreach (var item in cashbookreceiptt)

                {
                    commonvm cbr = new commonvm();
                    DateTime Receiptdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));

                    // The range test uses this debit row's date, so a credit row is found only
                    // when the debit date is in range; an out-of-range debit yields null and is
                    // skipped.
                    ReceiptCreditDetail cashbookreceipt = await Task.Run(() => db.ReceiptCreditDetails.Where(c => (Receiptdate >= fdate && Receiptdate <= tdate) && c.ReceiptNumber == item.ReceiptNumber).Select(c => c).FirstOrDefault());

                    // This reads the same table as the outer query with the same number and the
                    // same range test, so whenever the credit row was found, this lookup also
                    // finds a row; at least the current debit row qualifies.
                    ReceiptDebitDetail cashbookreceiptdeb = await Task.Run(() => db.ReceiptDebitDetails.Where(c => (Receiptdate >= fdate && Receiptdate <= tdate) && c.ReceiptNumber == item.ReceiptNumber).Select(c => c).FirstOrDefault());
                    string recint = item.ReceiptNumber.ToString();
                    string reciept = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileBlobLink).FirstOrDefault();
                    string recieptname = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileName).FirstOrDefault();
                    if (cashbookreceipt != null)
                    {
                        DateTime RDate = DateTime.Parse(cashbookreceipt.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                        string dateee = Convert.ToString(RDate.ToShortDateString());
                        cbr.ReceiptDate = dateee;
                        cbr.ReceiptNumber = cashbookreceipt.ReceiptNumber;
                        cbr.RecCreditToAccountId = cashbookreceipt.CreditToAccountId;
                        cbr.RecCreditToAccountName = cashbookreceipt.CreditToAccountName;
                        // Dereferenced without ?. because, as traced above, the debit lookup
                        // returns a row whenever cashbookreceipt is non-null.
                        cbr.RecDebitByAccountName = cashbookreceiptdeb.DebitByAccountName;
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
                        cbr.sortdate = Receiptdate;
                        cbr.Reciept = reciept;
                        cbr.RecieptName = recieptname;
                        cbr.RemittanceDate = cashbookreceipt.RemittanceDate;
                        comm.Add(cbr);
                    }

                }



                // Sorting by sortdate uses the debit row's date, which was also the date tested
                // against the range.
                List<commonvm> cashbookrec = await Task.Run(() => comm.OrderBy(s => s.sortdate).ToList());
                return Ok(cashbookrec);
            }
            catch (Exception e)
            {

                throw e;
            }
        }
    }
}
