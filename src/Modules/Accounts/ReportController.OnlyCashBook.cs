/*
 * Builds one cash book listing for a date range from four sources: receipts debited to account
 * code "1001-A-001", payments credited to it, payments debited to it, and contra entries credited
 * to account id "1". For each source the code loads every candidate row for the account. For each
 * candidate it then re-queries the matching detail row by number and financial year, using the
 * candidate's parsed date as an in-range gate, and adds a commonvm row only when that lookup finds
 * something. Every row also carries the same balance and opening-balance queries, plus any
 * attached file link and name. The combined list is sorted by date and returned as the HTTP
 * response.
 */
using Application.Dal.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using BILLING.API.Modules.Accounts.Models;

namespace BILLING.API.Modules.Accounts
{

    public partial class ReportController : ApiController
    {
        /// <summary>
        /// Handles GET with both bounds in one path segment as "from,to". Rows whose own date falls
        /// between the bounds, inclusive at both ends, are kept. An empty list is returned when
        /// nothing matches.
        /// </summary>
        [HttpGet]
        [Route("api/Report/getOnlyCashbook/{datee}")]
        public async Task<IHttpActionResult> getOnlyCashbook(string datee)
        {
            try
            {
                // Only the first two comma-separated parts are read. With fewer than two, dates[1]
                // throws and the request fails through the catch below.
                string[] dates = datee.Split(',');
                // The en-IN culture reads a numeric date day first, so the bound must be in day,
                // month, year order whatever the server's own culture.
                DateTime fdate = DateTime.Parse(dates[0], System.Globalization.CultureInfo.CreateSpecificCulture("en-IN"));
                // A bound with no time part parses to midnight, so an entry whose parsed date has
                // a later time on the last day fails the upper check.
                DateTime tdate = DateTime.Parse(dates[1], System.Globalization.CultureInfo.CreateSpecificCulture("en-IN"));

                // Collects rows from all four sources in insertion order; they are sorted only at
                // the end.
                var comm = new List<commonvm>();

                // These three are left as unexecuted queries, not lists. They run when enumerated,
                // not here, and the same query objects are assigned to every row.
                var CreditBalance = db.BranchTransactions.Where(c => c.SubGroupCode == "1001-A-001").Select(c => c.CreditBalance);
                var DebitBalance = db.BranchTransactions.Where(c => c.SubGroupCode == "1001-A-001").Select(c => c.DebitBalance);
                // The opening balance is read from the sub-head master for the same account code,
                // not from the transactions.
                var ob = db.SubHeadMasters.Where(c => c.SubHeadCode == "1001-A-001").Select(c => c.DrOpeningBalance);

                // Loads every receipt debit row for the account with no date filter; the range
                // check happens per row inside the loop.
                List<ReceiptDebitDetail> cashbookreceiptt = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == "1001-A-001").ToList();

                foreach (var item in cashbookreceiptt)
                {
                    var cbr = new commonvm();
                    // ReceiptDate is stored as a string, so each row is parsed with the same
                    // day-first culture. An unparseable value throws and aborts the whole report.
                    var Receiptdate = DateTime.Parse(item.ReceiptDate, System.Globalization.CultureInfo.CreateSpecificCulture("en-IN"));
                    // Receiptdate, fdate and tdate are all locals, so the date test does not
                    // depend on c and is true or false for every row alike. Outside the range the
                    // query yields null and the receipt is skipped below. Matching on both
                    // ReceiptNumber and Fy keeps a number reused in another financial year apart.
                    // Each Task.Run is awaited before the next query starts, so the shared db
                    // context runs one query at a time.
                    var cashbookreceipt = await Task.Run(() => db.ReceiptCreditDetails.Where(c => Receiptdate >= fdate && Receiptdate <= tdate && c.ReceiptNumber == item.ReceiptNumber && c.Fy == item.Fy).Select(c => c).FirstOrDefault());
                    // Fetches the debit side of the same receipt to supply the debit account name.
                    var cashbookreceiptdeb = await Task.Run(() => db.ReceiptDebitDetails.Where(c => Receiptdate >= fdate && Receiptdate <= tdate && c.ReceiptNumber == item.ReceiptNumber && c.Fy == item.Fy).Select(c => c).FirstOrDefault());

                    {
                        // Folder records key receipts by a string number, so the number is
                        // converted before comparing. Two separate queries read the link and file
                        // name of the first matching record, and both are null when no file is
                        // attached.
                        string recint = item.ReceiptNumber.ToString();
                        var reciept = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileBlobLink).FirstOrDefault();
                        var recieptname = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileName).FirstOrDefault();
                        // Null here means the receipt is out of range or has no credit row for
                        // that number and year; either way nothing is added.
                        if (cashbookreceipt != null)
                        {
                            // The shown date comes from the credit row and is formatted in the
                            // server's current culture. sortdate keeps the parsed debit-row date
                            // for ordering.
                            var RDate = DateTime.Parse(cashbookreceipt.ReceiptDate, System.Globalization.CultureInfo.CreateSpecificCulture("en-IN"));
                            string dateee = RDate.ToShortDateString();
                            cbr.ReceiptDate = dateee;
                            cbr.ReceiptNumber = cashbookreceipt.ReceiptNumber;
                            cbr.RecCreditToAccountId = cashbookreceipt.CreditToAccountId;
                            cbr.RecCreditToAccountName = cashbookreceipt.CreditToAccountName;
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
                            cbr.CreditBalance = CreditBalance;
                            cbr.DebitBalance = DebitBalance;
                            cbr.openingBalance = ob;

                            comm.Add(cbr);
                        }
                    }
                }

                // Payments run the other way round: candidates are credit rows where the account
                // is credited, and the detail comes from the debit side.
                List<PaymentCreditDetail> cashbookpaymentt = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == "1001-A-001").ToList();

                foreach (var items in cashbookpaymentt)
                {
                    var cbp = new commonvm();
                    var Paymentdate = DateTime.Parse(items.PaymentDate, System.Globalization.CultureInfo.CreateSpecificCulture("en-IN"));
                    // Same all-or-nothing date gate as for receipts, keyed on PaymentNumber and
                    // Fy.
                    var cashbookpymnt = await Task.Run(() => db.PaymentDebitDetails.Where(c => Paymentdate >= fdate && Paymentdate <= tdate && c.PaymentNumber == items.PaymentNumber && c.Fy == items.Fy).Select(c => c).FirstOrDefault());
                    var cashbookpymntcred = await Task.Run(() => db.PaymentCreditDetails.Where(c => Paymentdate >= fdate && Paymentdate <= tdate && c.PaymentNumber == items.PaymentNumber && c.Fy == items.Fy).Select(c => c).FirstOrDefault());
                    string payint = items.PaymentNumber.ToString();
                    // Voucher attachments come from the payment folder table, matched on the
                    // payment number as a string.
                    var voucher = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileBlobLink).FirstOrDefault();
                    var vouchername = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileName).FirstOrDefault();

                    // A row is built only when the debit-side match exists; the credit-side match
                    // supplies just the credit account name.
                    if (cashbookpymnt != null)
                    {
                        var pdatee = DateTime.Parse(cashbookpymnt.PaymentDate, System.Globalization.CultureInfo.CreateSpecificCulture("en-IN"));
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
                        cbp.sortdate = Paymentdate;
                        cbp.address = cashbookpymnt.address;
                        cbp.adharnum = cashbookpymnt.adharnum;
                        cbp.areapin = cashbookpymnt.areapin;
                        cbp.mobnum = cashbookpymnt.mobnum;
                        cbp.pannum = cashbookpymnt.pannum;
                        cbp.name = cashbookpymnt.name;
                        cbp.email = cashbookpymnt.email;
                        cbp.modeofpayment = cashbookpymnt.modeofpayment;
                        // deductionamount is copied only for these payment rows; the other sources
                        // leave it unset.
                        cbp.deductionamount = cashbookpymnt.deductionamount;
                        cbp.Voucher = voucher;
                        cbp.VoucherName = vouchername;
                        cbp.RemittanceDate = cashbookpymnt.RemittanceDate;
                        cbp.CreditBalance = CreditBalance;
                        cbp.DebitBalance = DebitBalance;
                        cbp.openingBalance = ob;
                        comm.Add(cbp);
                    }
                }

                {
                    // Payments where the account is debited are listed as receipt-style rows. The
                    // payment number goes into ReceiptNumber and the credit amount into
                    // RecCreditAmount, so these rows fill the same fields as receipts in the
                    // output.
                    List<PaymentDebitDetail> cashbookpayreceiptt = db.PaymentDebitDetails.Where(c => c.DebitByAccountId == "1001-A-001").ToList();
                    foreach (var item in cashbookpayreceiptt)
                    {
                        var cbr = new commonvm();

                        var Receiptdate = DateTime.Parse(item.PaymentDate, System.Globalization.CultureInfo.CreateSpecificCulture("en-IN"));
                        // Here the credit-side row is the main detail and the debit side supplies
                        // only the debit account name, as in the receipt block.
                        var cashbookreceipt = await Task.Run(() => db.PaymentCreditDetails.Where(c => Receiptdate >= fdate && Receiptdate <= tdate && c.PaymentNumber == item.PaymentNumber && c.Fy == item.Fy).Select(c => c).FirstOrDefault());
                        var cashbookreceiptdeb = await Task.Run(() => db.PaymentDebitDetails.Where(c => Receiptdate >= fdate && Receiptdate <= tdate && c.PaymentNumber == item.PaymentNumber && c.Fy == item.Fy).Select(c => c).FirstOrDefault());


                        string recint = item.PaymentNumber.ToString();
                        // Attachments for these rows still come from the payment folder table but
                        // are exposed through the Reciept fields.
                        var reciept = db.paymentfolderdetails.Where(c => c.Paymentnumber == recint).Select(c => c.FileBlobLink).FirstOrDefault();
                        var recieptname = db.paymentfolderdetails.Where(c => c.Paymentnumber == recint).Select(c => c.FileName).FirstOrDefault();

                        if (cashbookreceipt != null)
                        {
                            var RDate = DateTime.Parse(cashbookreceipt.PaymentDate, System.Globalization.CultureInfo.CreateSpecificCulture("en-IN"));
                            string dateee = RDate.ToShortDateString();
                            cbr.ReceiptNumber = cashbookreceipt.PaymentNumber;
                            cbr.ReceiptDate = dateee;
                            cbr.RecCreditToAccountId = cashbookreceipt.CreditToAccountId;
                            cbr.RecCreditToAccountName = cashbookreceipt.CreditToAccountName;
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
                            cbr.CreditBalance = CreditBalance;
                            cbr.DebitBalance = DebitBalance;
                            cbr.openingBalance = ob;
                            comm.Add(cbr);
                        }
                    }
                }

                {
                    // Contra entries use account id "1" rather than the sub-group code used above;
                    // only contra credit rows to that id are candidates.
                    List<ContraEntryCreditDetail> cashbookcontra = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == "1").ToList();
                    foreach (var items in cashbookcontra)
                    {
                        var cbr = new commonvm();
                        // ContraEntryDate is already a nullable DateTime, so no parsing is needed.
                        // A null date fails both range comparisons and the entry is dropped.
                        DateTime? contradate = items.ContraEntryDate;
                        var cashbookcon = await Task.Run(() => db.ContraEntryDebitDetails.Where(c => contradate >= fdate && contradate <= tdate && c.ContraEntryNumber == items.ContraEntryNumber && c.DebitByAccountId == "1").Select(c => c).FirstOrDefault());
                        // Only this credit-side lookup feeds the row. It repeats the account
                        // filter, so a contra number with several credit lines resolves to the one
                        // credited to "1".
                        var cashbookconcred = await Task.Run(() => db.ContraEntryCreditDetails.Where(c => contradate >= fdate && contradate <= tdate && c.ContraEntryNumber == items.ContraEntryNumber && c.CreditToAccountId == "1").Select(c => c).FirstOrDefault());

                        string conint = items.ContraEntryNumber.ToString();
                        // Contra attachments come from their own folder table but are exposed
                        // through the Reciept fields, like receipts.
                        var voucher = db.contrafolderdetails.Where(c => c.Contranumber == conint).Select(c => c.FileBlobLink).FirstOrDefault();
                        var vouchername = db.contrafolderdetails.Where(c => c.Contranumber == conint).Select(c => c.FileName).FirstOrDefault();

                        if (cashbookconcred != null)
                        {
                            DateTime? RDate = cashbookconcred.ContraEntryDate;
                            // Convert.ToString on the date uses the current culture's full
                            // date-and-time form, so contra rows show a time, unlike the short
                            // dates of the other sources.
                            string dateee = Convert.ToString(RDate);
                            cbr.ReceiptDate = dateee;
                            cbr.ReceiptNumber = cashbookconcred.ContraEntryNumber;
                            cbr.RecCreditToAccountId = cashbookconcred.CreditToAccountId;
                            cbr.RecCreditToAccountName = cashbookconcred.CreditToAccountName;
                            cbr.RecCreditAmount = cashbookconcred.CreditAmount;
                            cbr.CreditAccountCurrentBalance = cashbookconcred.CreditAccountCurrentBalance;
                            cbr.Narration = cashbookconcred.Narration;
                            cbr.address = cashbookconcred.address;
                            cbr.adharnum = cashbookconcred.adharnum;
                            cbr.areapin = cashbookconcred.areapin;
                            cbr.mobnum = cashbookconcred.mobnum;
                            cbr.pannum = cashbookconcred.pannum;
                            cbr.name = cashbookconcred.name;
                            cbr.email = cashbookconcred.email;
                            cbr.modeofpayment = cashbookconcred.modeofpayment;
                            cbr.sortdate = contradate;
                            cbr.Reciept = voucher;
                            cbr.RecieptName = vouchername;
                            cbr.CreditBalance = CreditBalance;
                            cbr.DebitBalance = DebitBalance;
                            cbr.openingBalance = ob;
                            // VoucherType is set only on contra rows, while cheque, DD and
                            // remittance fields stay unset here.
                            cbr.VoucherType = cashbookconcred.VoucherType;

                            comm.Add(cbr);
                        }
                    }
                }


                // OrderBy is stable, so rows with equal date and number keep insertion order:
                // receipts, payments, payment debits, then contras. Payment rows never set
                // ReceiptNumber, so among same-date rows they sort by its unset value.
                var cashbookpymt1 = await Task.Run(() => comm.OrderBy(s => s.sortdate).ThenBy(s => s.ReceiptNumber).ToList());
                return Ok(cashbookpymt1);
            }
            catch (Exception e)
            {
                // Any failure, such as a bad date string or a missing second bound, is rethrown.
                // The request then ends in an error response rather than a partial list.
                throw e;
            }
        }


    }
}
