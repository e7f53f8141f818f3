/*
 * Builds a bank book for one account head over a date range and returns it as one date-sorted
 * list. The single GET action reads a from-date, a to-date and a head code from one
 * comma-separated route value, and derives an April-to-March financial year from the from-date. It
 * gathers rows from four sources: receipts that debit or credit the head, payments crediting it,
 * and contra entries on either side. Each source is mapped into the shared commonvm shape, so
 * receipts, payments and contras sit side by side in one list. Every row also carries the head's
 * branch balances and opening balance.
 */
using Application.Dal.DataModel;
using BILLING.API.Modules.Accounts.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;

namespace BILLING.API.Modules.Accounts
{

    public partial class ReportController : ApiController
    {

        //bankbooknew

        [HttpGet]
        [Route("api/Report/getOnlybankbook/{datee}")]
        public async Task<IHttpActionResult> getOnlybankbook(string datee)
        {
            // Every step runs inside this try, so a parse error or a short route value leaves
            // through the catch below instead of returning a partial list.
            try
            {
               // Filled below with a text such as "2023-2024" and then used as a lower bound on
               // the Fy column of receipt and payment rows.
               string financiallyear = "";

                // The route value must hold at least three comma-separated parts: from-date,
                // to-date and head code, e.g. "2023-05-10,2024-03-31,BH01". With fewer parts, the
                // index reads below throw.
                string[] dates = datee.Split(',');
               


                // The head code filters receipts, payments, branch balances and the sub-head
                // lookup.
                string bankHead = dates[2];

                // Both bounds are parsed with the en-IN culture. Each receipt, payment and contra
                // date is later tested against them inclusively.
                DateTime fdate = DateTime.Parse(dates[0], CultureInfo.CreateSpecificCulture("en-IN"));
                DateTime tdate = DateTime.Parse(dates[1], CultureInfo.CreateSpecificCulture("en-IN"));
                // The from-date text is split again on '-' to read its parts by position, so it
                // must be written year first, then month. The financial year comes only from this
                // from-date and not from the to-date.
                var dateenew = dates[0].Split('-');

                var dd = dateenew[2];
                // Convert.ToInt32 throws if the month or year part is not numeric.
                var mm = Convert.ToInt32(dateenew[1]);
                var yy = Convert.ToInt32(dateenew[0]);
                var year = yy;
                var month = mm;

                // The financial year starts in April. For "2023-05-10", month 5 is at least 4, so
                // the year is "2023-2024". For "2024-02-01", month 2 is below 4, so the year is
                // also "2023-2024".
                var startMonth = 4;
                if (month >= startMonth)
                    financiallyear = string.Format("{0}-{1}", year, year + 1);
                else
                    financiallyear = string.Format("{0}-{1}", year - 1, year);
                //<Receipt>
                List<commonvm> comm = new List<commonvm>();
                // Receipt debit rows where the bank head is debited, kept when their Fy text sorts
                // at or after the computed year. The comparison is on text, not on dates.
                List<ReceiptDebitDetail> cashbookreceiptt = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == bankHead).Where(c => string.Compare(c.Fy, financiallyear) >= 0).ToList();
                // Receipt credit rows where the bank head is credited, with the same Fy bound. A
                // receipt that both debits and credits this head yields a row from each loop
                // below.
                List<ReceiptCreditDetail> cashbookreceipttcred = db.ReceiptCreditDetails.Where(c => c.CreditToAccountId == bankHead).Where(c => string.Compare(c.Fy, financiallyear) >= 0).ToList();

                // This sequence and the next two are built once and assigned unchanged to every
                // output row. They are not values worked out per row.
                var CreditBalance = db.BranchTransactions.Where(c => c.SubGroupCode == bankHead).Select(c => c.CreditBalance);
                var DebitBalance = db.BranchTransactions.Where(c => c.SubGroupCode == bankHead).Select(c => c.DebitBalance);

                // Opening balance of the head, taken from the sub-head master by its code.
                var ob = db.SubHeadMasters.Where(c => c.SubHeadCode == bankHead).Select(c => c.DrOpeningBalance);

                // Contra tables store accounts by the numeric ID of the sub-head, not by its code,
                // so the ID is fetched here and turned into text. If no sub-head matches,
                // FirstOrDefault gives 0 and hid becomes "0".
                int headid = db.SubHeadMasters.Where(c => c.SubHeadCode == bankHead).Select(c => c.ID).FirstOrDefault();
                string hid = headid.ToString();



                // Receipts where the bank head is the debited account. The row's display fields
                // come from the credit side of the same receipt.
                if (cashbookreceiptt.Count != 0)
                {

                    foreach (var item in cashbookreceiptt)
                    {

                        commonvm cbr = new commonvm();

                        // The receipt date is stored as text and parsed with the same culture as
                        // the bounds. The parsed value also becomes the row's sortdate.
                        DateTime Receiptdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                        // The range test uses the local Receiptdate, not a column, so within one
                        // item it is either true for every row or false for every row. The result
                        // is the first credit row with the same receipt number and Fy when the
                        // date is in range, and null otherwise.
                        ReceiptCreditDetail cashbookreceipt = await Task.Run(() => db.ReceiptCreditDetails.Where(c => Receiptdate >= fdate && Receiptdate <= tdate && c.ReceiptNumber == item.ReceiptNumber && c.Fy == item.Fy).Select(c => c).FirstOrDefault());
                        // This debit lookup uses the same number, Fy and date test as the credit
                        // lookup. So when the credit lookup finds a row, this one finds at least
                        // the debit row being iterated.
                        ReceiptDebitDetail cashbookreceiptdeb = await Task.Run(() => db.ReceiptDebitDetails.Where(c => Receiptdate >= fdate && Receiptdate <= tdate && c.ReceiptNumber == item.ReceiptNumber && c.Fy == item.Fy).Select(c => c).FirstOrDefault());
                        var recint = item.ReceiptNumber.ToString();
                        // Attachment link and file name are read by two separate queries keyed on
                        // the receipt number as text. Either is null when no folder record exists.
                        var reciept = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileBlobLink).FirstOrDefault();
                        var recieptname = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileName).FirstOrDefault();
                        // A receipt outside the date range, or one without a credit row, adds
                        // nothing to the result.
                        if (cashbookreceipt != null)
                        {
                            DateTime RDate = DateTime.Parse(cashbookreceipt.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                            // ToShortDateString formats with the server's current culture, so the
                            // displayed date text can differ from the en-IN input format.
                            var dateee = RDate.ToShortDateString();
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
                            // The same balance sequences and opening balance are attached to every
                            // row.
                            cbr.CreditBalance = CreditBalance;
                            cbr.DebitBalance = DebitBalance;
                            cbr.openingBalance = ob;
                            comm.Add(cbr);
                        }
                    }
                }

                {
                    // Receipts where the bank head is the credited account. Here the iterated
                    // credit row itself supplies the display fields.
                    foreach (var item in cashbookreceipttcred)
                    {
                        commonvm cbr = new commonvm();

                        DateTime Receiptdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                        // No query is needed on the credit side: the item is used directly when
                        // its date lies inclusively between the bounds, and null is used
                        // otherwise.
                        ReceiptCreditDetail cashbookreceipt = Receiptdate >= fdate && Receiptdate <= tdate ? item : null;
                        // The matching debit row may not exist, which is why its account name
                        // below is read with ?. and can be null.
                        ReceiptDebitDetail cashbookreceiptdeb = await Task.Run(() => db.ReceiptDebitDetails.Where(c => Receiptdate >= fdate && Receiptdate <= tdate && c.ReceiptNumber == item.ReceiptNumber && c.Fy == item.Fy).Select(c => c).FirstOrDefault());
                        var recint = item.ReceiptNumber.ToString();
                        var reciept = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileBlobLink).FirstOrDefault();
                        var recieptname = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileName).FirstOrDefault();
                        // Rows whose date falls outside the range are skipped, the same as in the
                        // debit-side loop.
                        if (cashbookreceipt != null)
                        {
                            DateTime RDate = DateTime.Parse(cashbookreceipt.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                            var dateee = RDate.ToShortDateString();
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
                //< / Receipt >

                //Payment

                List<PaymentCreditDetail> cashbookpaymentt = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == bankHead).Where(c => string.Compare(c.Fy, financiallyear) >= 0).ToList();
                // Payments where the bank head is the credited account. They are paired with their
                // debit detail, which supplies most output fields.
                foreach (var items in cashbookpaymentt)
                {
                    commonvm cbp = new commonvm();
                    
                    // The payment date is parsed from text and kept as sortdate, so receipts and
                    // payments interleave by date in the final order.
                    DateTime Paymentdate = DateTime.Parse(items.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    // As with receipts, the date test compares the captured local value. The query
                    // returns the first debit row with the same payment number and Fy, or null
                    // when the date is outside the range.
                    PaymentDebitDetail cashbookpymnt = await Task.Run(() => db.PaymentDebitDetails.Where(c => Paymentdate >= fdate && Paymentdate <= tdate && c.PaymentNumber == items.PaymentNumber && c.Fy == items.Fy).Select(c => c).FirstOrDefault());
                    PaymentCreditDetail cashbookpymntcred = await Task.Run(() => db.PaymentCreditDetails.Where(c => Paymentdate >= fdate && Paymentdate <= tdate && c.PaymentNumber == items.PaymentNumber && c.Fy == items.Fy).Select(c => c).FirstOrDefault());
                    var payint = items.PaymentNumber.ToString();
                    // Voucher attachment link and name are read by the payment number as text, and
                    // are null when absent.
                    var voucher = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileBlobLink).FirstOrDefault();
                    var vouchername = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileName).FirstOrDefault();


                    // Only payments with a debit row inside the range are added. The credit lookup
                    // on the next query shares the same conditions and includes the iterated row,
                    // so it is non-null whenever this branch runs.
                    if (cashbookpymnt != null)
                    {
                        DateTime pdatee = DateTime.Parse(cashbookpymnt.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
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
                        // Payments alone copy a deduction amount. Receipt and contra rows leave it
                        // unset.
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

                //contra
                List<ContraEntryCreditDetail> cashbookcontra = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == hid).ToList();
                // Contra entries where the head, matched by its ID text, is credited. Unlike
                // receipts and payments, no Fy filter is applied.
                foreach (var items in cashbookcontra)

                {
                    commonvm cbp = new commonvm();
                    
                    // Contra dates are nullable. A null date makes both range comparisons false,
                    // so the lookups return null and the entry is skipped.
                    DateTime? contradate = items.ContraEntryDate;
                    // This debit lookup is not used when building the row. Only the credit lookup
                    // decides whether a row is added.
                    ContraEntryDebitDetail cashbookcon = await Task.Run(() => db.ContraEntryDebitDetails.Where(c => contradate >= fdate && contradate <= tdate && c.ContraEntryNumber == items.ContraEntryNumber && c.DebitByAccountId == hid).Select(c => c).FirstOrDefault());
                    ContraEntryCreditDetail cashbookconcred = await Task.Run(() => db.ContraEntryCreditDetails.Where(c => contradate >= fdate && contradate <= tdate && c.ContraEntryNumber == items.ContraEntryNumber && c.CreditToAccountId == hid).Select(c => c).FirstOrDefault());
                    string conint = items.ContraEntryNumber.ToString();
                    var voucher = db.contrafolderdetails.Where(c => c.Contranumber == conint).Select(c => c.FileBlobLink).FirstOrDefault();
                    var vouchername = db.contrafolderdetails.Where(c => c.Contranumber == conint).Select(c => c.FileName).FirstOrDefault();


                    // A row is added when a credit row for this entry number and head exists and
                    // the entry date lies in range.
                    if (cashbookconcred != null)
                    {
                        DateTime? RDate = cashbookconcred.ContraEntryDate;
                        // A nullable date passed to Convert.ToString yields the full date-time
                        // text in the current culture, or an empty string when null. So contra
                        // dates look different from receipt and payment dates.
                        var dateee = Convert.ToString(RDate);
                        cbp.PaymentDate = dateee;
                        cbp.PaymentNumber = cashbookconcred.ContraEntryNumber;
                        cbp.PayCreditToAccountName = cashbookconcred.CreditToAccountName;
                        // The contra credit amount goes into the payment amount field, so on the
                        // credited side it shows like a payment.
                        cbp.PayDebitAmount = cashbookconcred.CreditAmount;
                        cbp.Narration = cashbookconcred.Narration;
                        cbp.sortdate = contradate;
                        cbp.address = cashbookconcred.address;
                        cbp.adharnum = cashbookconcred.adharnum;
                        cbp.areapin = cashbookconcred.areapin;
                        cbp.mobnum = cashbookconcred.mobnum;
                        cbp.pannum = cashbookconcred.pannum;
                        cbp.name = cashbookconcred.name;
                        cbp.email = cashbookconcred.email;
                        cbp.modeofpayment = cashbookconcred.modeofpayment;
                        cbp.Voucher = voucher;
                        cbp.VoucherName = vouchername;
                        cbp.VoucherType = cashbookconcred.VoucherType;
                        cbp.CreditBalance = CreditBalance;
                        cbp.DebitBalance = DebitBalance;
                        cbp.openingBalance = ob;
                        comm.Add(cbp);
                    }

                }


                // Contra entries where the head is debited, mirroring the loop above but taking
                // fields from the debit side.
                List<ContraEntryDebitDetail> cashbookcontradeb = db.ContraEntryDebitDetails.Where(c => c.DebitByAccountId == hid).ToList();
                foreach (var items in cashbookcontradeb)

                {
                    commonvm cbp = new commonvm();
                    
                    DateTime? contradate = items.ContraEntryDate;
                    // Here the debit lookup decides inclusion. The credit lookup on the next line
                    // is not used when building the row.
                    ContraEntryDebitDetail cashbookcon = await Task.Run(() => db.ContraEntryDebitDetails.Where(c => contradate >= fdate && contradate <= tdate && c.ContraEntryNumber == items.ContraEntryNumber && c.DebitByAccountId == hid).Select(c => c).FirstOrDefault());
                    ContraEntryCreditDetail cashbookconcred = await Task.Run(() => db.ContraEntryCreditDetails.Where(c => contradate >= fdate && contradate <= tdate && c.ContraEntryNumber == items.ContraEntryNumber && c.CreditToAccountId == hid).Select(c => c).FirstOrDefault());
                    string conint = items.ContraEntryNumber.ToString();
                    var voucher = db.contrafolderdetails.Where(c => c.Contranumber == conint).Select(c => c.FileBlobLink).FirstOrDefault();
                    var vouchername = db.contrafolderdetails.Where(c => c.Contranumber == conint).Select(c => c.FileName).FirstOrDefault();


                    // Rows with a null or out-of-range date, or no debit row for this number and
                    // head, are skipped.
                    if (cashbookcon != null)
                    {
                        DateTime? RDate = cashbookcon.ContraEntryDate;
                        var dateee = Convert.ToString(RDate);
                        cbp.PaymentDate = dateee;
                        cbp.PaymentNumber = cashbookcon.ContraEntryNumber;
                        cbp.PayDebitByAccountId = cashbookcon.DebitByAccountId;
                        cbp.PayDebitByAccountName = cashbookcon.DebitByAccountName;
                        // Both the payee name and the credit-to name take the debit account name.
                        cbp.PayCreditToAccountName = cashbookcon.DebitByAccountName;
                        // The debit amount goes into the receipt amount field, so on the debited
                        // side a contra shows like a receipt.
                        cbp.RecCreditAmount = cashbookcon.DebitAmount;
                        cbp.Narration = cashbookcon.Narration;
                        cbp.sortdate = contradate;
                        cbp.address = cashbookcon.address;
                        cbp.adharnum = cashbookcon.adharnum;
                        cbp.areapin = cashbookcon.areapin;
                        cbp.mobnum = cashbookcon.mobnum;
                        cbp.pannum = cashbookcon.pannum;
                        cbp.name = cashbookcon.name;
                        cbp.email = cashbookcon.email;
                        cbp.modeofpayment = cashbookcon.modeofpayment;
                        cbp.Voucher = voucher;
                        cbp.VoucherName = vouchername;
                        cbp.VoucherType = cashbookcon.VoucherType;
                        cbp.CreditBalance = CreditBalance;
                        cbp.DebitBalance = DebitBalance;
                        cbp.openingBalance = ob;
                        comm.Add(cbp);
                    }

                }
                //<Contra>

                List<commonvm> cashbookpymt1 = await Task.Run(() => comm.OrderBy(s => s.sortdate).ToList());
                // The list is returned with 200 OK. When nothing matches, it is empty rather than
                // null.
                return this.Ok(cashbookpymt1);
            }
            catch (Exception e)
            {
                // Parse errors and index errors from a short route value are rethrown here, so the
                // request fails instead of returning a partial list.
                throw e;
            }

        }
    }
    }
