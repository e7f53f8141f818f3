/*
 * Web API report endpoints for cash book and trial balance figures. All of them use the
 * controller's db member. The date-based endpoints take one comma-separated route segment, parse
 * its dates with the en-IN culture, load rows into memory and keep only those whose parsed string
 * date falls in the range. getOnlymonthwise puts receipts credited to one account and payments
 * debited from it into a single list sorted by date. PostPaymentsCashBook builds the payment rows
 * for every account, and PostCashBookOpeningBalance returns the closing balance records in a
 * range. PostTrialBalance resolves a financial year from its id and returns what R_TrialBalance
 * produces for it.
 */
using Application.Dal.DataModel;
using BILLING.API.Modules.Accounts.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : ApiController
    {

        /// <summary>
        /// Expects datee as "fromDate,toDate,accountId" and returns receipts and payments for that
        /// account as one list of commonvm. Receipt rows fill the Rec* fields and payment rows fill
        /// the Pay* fields.
        /// </summary>
        [HttpGet]
        [Route("api/Report/getOnlymonthwise/{datee}")]
        public async Task<IHttpActionResult> getOnlymonthwise(string datee)
        {
            try
            
            {
                 
                // With fewer than three comma-separated parts, dates[2] throws
                // IndexOutOfRangeException and the catch rethrows it.
                string[] dates = datee.Split(',');
               
                var subheadCode = dates[2];

                // The en-IN culture reads numeric dates day first (dd/MM/yyyy). A bound given
                // without a time parses to midnight, and that time takes part in the range checks
                // below.
                var fdate = DateTime.Parse(dates[0], CultureInfo.CreateSpecificCulture("en-IN"));

                var tdate = DateTime.Parse(dates[1], CultureInfo.CreateSpecificCulture("en-IN"));

                List<commonvm> comm = new List<commonvm>();

            // Only the account filter runs in the database. ReceiptDate is a string, so the date
            // range is checked per row after parsing.
            var cashbookreceiptt = db.ReceiptCreditDetails.Where(c => c.CreditToAccountId == subheadCode)
               .ToList();

            foreach (var item in cashbookreceiptt)
            {
                commonvm cbr = new commonvm();

                    

                // A ReceiptDate that does not parse throws FormatException, which aborts the whole
                // request.
                var Receiptdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));

                // Out-of-range rows become null and are skipped at the check below, but the
                // lookups that follow still run for them.
                var cashbookreceipt = Receiptdate >= fdate && Receiptdate <= tdate ? item : null;

                // Receiptdate, fdate and tdate are captured locals with one value per iteration.
                // For an in-range row this returns the first debit line with the same receipt
                // number, or null if there is none.
                var cashbookreceiptdeb = await Task.Run(() => db.ReceiptDebitDetails.Where(c => Receiptdate >= fdate && Receiptdate <= tdate && c.ReceiptNumber == item.ReceiptNumber).Select(c => c).FirstOrDefault());
                // The folder table stores receipt numbers as strings, so the number is converted
                // before it is compared.
                var recint = item.ReceiptNumber.ToString();
                // The attachment link and the file name come from two separate queries, each
                // taking the first matching folder row. Both are null when no attachment exists.
                var reciept = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileBlobLink).FirstOrDefault();
                var recieptname = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileName).FirstOrDefault();

                if (cashbookreceipt != null)
                {
                    var RDate = DateTime.Parse(cashbookreceipt.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    // ToShortDateString formats with the server's current culture, not en-IN, so
                    // the output format depends on the host.
                    string dateee = Convert.ToString(RDate.ToShortDateString());
                    cbr.ReceiptDate = dateee;

                    cbr.ReceiptNumber = cashbookreceipt.ReceiptNumber;
                    cbr.RecCreditToAccountId = cashbookreceipt.CreditToAccountId;
                    cbr.RecCreditToAccountName = cashbookreceipt.CreditToAccountName;
                    // The debit account name stays null when no matching debit line was found.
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

                    // sortdate keeps the full parsed DateTime, so the final ordering is
                    // chronological rather than by the formatted string.
                    cbr.sortdate = Receiptdate;

                    cbr.Reciept = reciept;
                    cbr.RecieptName = recieptname;
                    cbr.RemittanceDate = cashbookreceipt.RemittanceDate;

                    comm.Add(cbr);
                }


            }
            List<CashbookPayment> cashbookpymt = new List<CashbookPayment>();

            // This mirrors the receipt pass for payments whose debit side is the same account.
            // Both kinds go into the same comm list.
            var cashbookpaymentt = db.PaymentDebitDetails.Where(c => c.DebitByAccountId == subheadCode)
               .ToList();

            foreach (var items in cashbookpaymentt)
            {
                commonvm cbp = new commonvm();

                var Paymentdate = DateTime.Parse(items.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));

                
                var cashbookpymnt = Paymentdate >= fdate && Paymentdate <= tdate ? items : null;
                // As with receipts, this effectively fetches the first credit line with the same
                // payment number for an in-range row.
                var cashbookpymntcred = await Task.Run(() => db.PaymentCreditDetails.Where(c => Paymentdate >= fdate && Paymentdate <= tdate && c.PaymentNumber == items.PaymentNumber).Select(c => c).FirstOrDefault());

                var payint = items.PaymentNumber.ToString();

                var voucher = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileBlobLink).FirstOrDefault();
                var vouchername = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileName).FirstOrDefault();
               
                    if (cashbookpymnt != null)
                    {


                    var pdatee = DateTime.Parse(cashbookpymnt.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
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
                    // Deduction amount and voucher details exist only on payment rows. Receipt
                    // rows leave them unset.
                    cbp.deductionamount = cashbookpymnt.deductionamount;
                    cbp.Voucher = voucher;
                    cbp.VoucherName = vouchername;
                    cbp.RemittanceDate = cashbookpymnt.RemittanceDate;

                    comm.Add(cbp);
                    }
              

            }

                // OrderBy is a stable sort. When a receipt and a payment share the same sortdate,
                // the receipt stays first because all receipts were added before any payment.
                List<commonvm> cashbookpymt1 = await Task.Run(() => comm
                .OrderBy(s => s.sortdate)

                .ToList());


                return Ok(cashbookpymt1);
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Expects datedata as "fromDate,toDate"; further parts are ignored. Returns the date and
        /// bank balance of each cash book closing that falls in the range.
        /// </summary>
        [HttpGet]
        [Route("api/Report/PostCashBookOpeningBalance/{datedata}")]
        public async Task<IHttpActionResult> PostCashBookOpeningBalance(string datedata)
        {

            string[] dates = datedata.Split(',');
            var fdate = DateTime.Parse(dates[0], CultureInfo.CreateSpecificCulture("en-IN"));
            // Rebuilding the date from year, month and day drops any time part, so closings at any
            // time on the from day qualify. tdate keeps whatever time it was given.
            var fromdate = new DateTime(fdate.Year, fdate.Month, fdate.Day);
            var tdate = DateTime.Parse(dates[1], CultureInfo.CreateSpecificCulture("en-IN"));


            List<CashbookClosingData> cashbookopeningbal = new List<CashbookClosingData>();

            // Every closing row is loaded because CashBookClosingDate is a string and can only be
            // range-checked after parsing.
            var cashbookbalancedata = db.CashBookClosings.ToList();
            foreach (var item in cashbookbalancedata)
            {
               
                var closingdate =DateTime.Parse(item.CashBookClosingDate,CultureInfo.CreateSpecificCulture("en-IN"));
                // The date condition uses captured values, so this returns the row with the same
                // ID when the date is in range and null otherwise. It acts as the range filter and
                // costs one query per closing row.
                var cashbookopeningbalance = await Task.Run(() => db.CashBookClosings.Where(c => closingdate >= fromdate && closingdate <= tdate && c.ID== item.ID ).Select(c => c).FirstOrDefault());
                 if (cashbookopeningbalance != null)
                {
                    CashbookClosingData cbcd = new CashbookClosingData();

                    // The closing date is passed back as the stored string, not the parsed value.
                    cbcd.CashBookClosingDate = cashbookopeningbalance.CashBookClosingDate;
                    cbcd.CurrentBankBalance = cashbookopeningbalance.CurrentBankBalance;
                    cashbookopeningbal.Add(cbcd);

                }
            }
                return Ok(cashbookopeningbal);

           

        }

        /// <summary>
        /// Same flow as the payment pass of getOnlymonthwise, but for all accounts, returning
        /// CashbookPayment without the Pay prefix on field names. Mode of payment is not copied,
        /// and only the first two parts of datess are used.
        /// </summary>
        [HttpGet]
        [Route("api/Report/PostPaymentsCashBook/{datess}")]
        public async Task<IHttpActionResult> PostPaymentsCashBook(string datess)
        {

            try

            {

                string[] dates = datess.Split(',');
                var fdate = DateTime.Parse(dates[0], CultureInfo.CreateSpecificCulture("en-IN"));

                var tdate = DateTime.Parse(dates[1], CultureInfo.CreateSpecificCulture("en-IN"));

                List<CashbookPayment> cashbookpymt = new List<CashbookPayment>();

                // There is no account filter here, so every payment debit row is loaded and
                // parsed.
                var cashbookpaymentt = db.PaymentDebitDetails

                   .ToList();

                foreach (var items in cashbookpaymentt)
                {
                    CashbookPayment cbp = new CashbookPayment();

                    var Paymentdate = DateTime.Parse(items.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));

                    var cashbookpymnt = Paymentdate >= fdate && Paymentdate <= tdate ? items : null;
                    // The captured range condition is constant per iteration, so this yields the
                    // first credit line with the same payment number for an in-range row.
                    var cashbookpymntcred = await Task.Run(() => db.PaymentCreditDetails.Where(c => Paymentdate >= fdate && Paymentdate <= tdate && c.PaymentNumber == items.PaymentNumber).Select(c => c).FirstOrDefault());


                    var payint = items.PaymentNumber.ToString();
                   
                    var voucher = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileBlobLink).FirstOrDefault();
                    var vouchername = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileName).FirstOrDefault();
                    // Rows outside the range still create a CashbookPayment and run the lookups
                    // above, but they are only added when inside the range.
                    if (cashbookpymnt != null)
                    {
                        var pdatee = DateTime.Parse(cashbookpymnt.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                        cbp.PaymentDate = pdatee.ToShortDateString();

                        cbp.PaymentNumber = cashbookpymnt.PaymentNumber;
                        cbp.DebitByAccountId = cashbookpymnt.DebitByAccountId;
                        cbp.DebitByAccountName = cashbookpymnt.DebitByAccountName;
                        cbp.CreditToAccountName = cashbookpymntcred?.CreditToAccountName;
                        cbp.DebitAmount = cashbookpymnt.DebitAmount;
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
                       
                        cbp.deductionamount = cashbookpymnt.deductionamount;
                        cbp.Voucher = voucher;
                        cbp.VoucherName = vouchername;
                        cbp.RemittanceDate = cashbookpymnt.RemittanceDate;

                        cashbookpymt.Add(cbp);
                    }

                }

                // Sorting on the parsed sortdate keeps payments chronological even though
                // PaymentDate was turned into display text.
                List<CashbookPayment> cashbookpymt1 = await Task.Run(() => cashbookpymt
                .OrderBy(s => s.sortdate)

                .ToList());
                return Ok(cashbookpymt1);
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /*TrialBalance*/
        [HttpGet]
        public async Task<IHttpActionResult> PostTrialBalance([FromUri(Name = "id")] int id)
        {
            // An id with no FinancialYearMasters row yields the default value of FinancialYear,
            // which is passed on to R_TrialBalance unchanged.
            var yr = db.FinancialYearMasters.Where(c => c.Id == id).Select(c => c.FinancialYear).FirstOrDefault();
            // Task.Run moves the R_TrialBalance call off the request thread, and its result is
            // returned as-is.
            var result = await Task.Run(() => db.R_TrialBalance(yr));


           

            return Ok(result);

        }
    }
}
