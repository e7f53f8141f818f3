/*
 * Builds a ledger for one account sub-head over a date range from every receipt, payment, contra
 * and journal line that credits or debits it, flattened into commonvm rows. PostLedgerData turns
 * the request's sub-group ID into a SubHeadCode and works out an April-start financial year from
 * FromDate. It then runs eight passes, one per voucher table and side. Each pass lists candidate
 * lines for the account, looks up the matching lines by voucher number inside the date window,
 * attaches any stored file link and adds a row. Every row carries the account's opening balances
 * and the shared balance queries. The list is sorted by date before it is returned.
 */
using Application.Dal.DataModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : System.Web.Http.ApiController
    {
        /// <summary>
        /// Takes a POST whose FromDate and ToDate are date strings and whose subgroupid is the ID
        /// of a SubHeadMasters row. It returns 200 with the sorted row list. Any exception leaves
        /// through the catch block, so one bad date string fails the whole request and no partial
        /// ledger is returned.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> PostLedgerData(getledgers getledgers)
        {
            try
            {
                // Both bounds are parsed with the en-IN culture, so slash-separated strings are
                // read day first: "05/04/2023" becomes 5 April 2023. Every range test below is
                // inclusive at both ends.
                DateTime fdate = DateTime.Parse(getledgers.FromDate, CultureInfo.CreateSpecificCulture("en-IN"));
                DateTime tdate = DateTime.Parse(getledgers.ToDate, CultureInfo.CreateSpecificCulture("en-IN"));
                string financiallyear = "";
                // The financial year is taken from FromDate split on '-', read as year, month,
                // day. A string in another order or without dashes fails on the index or on the
                // conversion below.
                string[] dateenew = getledgers.FromDate.Split('-');
                string dd = dateenew[2];
                int month = Convert.ToInt32(dateenew[1]);
                int year = Convert.ToInt32(dateenew[0]);
                int startMonth = 4;
                // Financial years start in April. FromDate 2023-02-15 has month 2, which is below
                // 4, so it gives "2022-2023". FromDate 2023-04-01 gives "2023-2024".
                if (month < startMonth)
                {
                    financiallyear = string.Format("{0}-{1}", year - 1, year);


                }
                else
                {
                    financiallyear = string.Format("{0}-{1}", year, year + 1);

                }
                string subgroupid = getledgers.subgroupid;
                // The request carries the master row's ID, but receipt, payment and journal lines
                // store the SubHeadCode, so the code is looked up first. An unknown ID leaves
                // subgrpcode null.
                var subgrpcode = db.SubHeadMasters.Where(c => c.ID.ToString() == subgroupid).Select(c => c.SubHeadCode).FirstOrDefault();
                List<commonvm> comm = new List<commonvm>();

                // These two are queries built with Where and Select and are not materialized with
                // ToList here. The same query objects are attached to every row below, so each row
                // refers to all BranchTransactions balances for the code, with no date filter.
                var CreditBalance = db.BranchTransactions.Where(c => c.SubGroupCode == subgrpcode).Select(c => c.CreditBalance);
                var DebitBalance = db.BranchTransactions.Where(c => c.SubGroupCode == subgrpcode).Select(c => c.DebitBalance);

                // Opening balances come from the master row found by code. Every row, the
                // empty-result placeholder included, copies its DrOpeningBalance and
                // CrOpeningBalance.
                Application.Dal.DataModel.SubHeadMaster ob = db.SubHeadMasters.Where(c => c.SubHeadCode == subgrpcode).Select(c => c).FirstOrDefault();
                // Pass 1 covers receipt lines that debit this account. Fy is compared as a string,
                // so with the "YYYY-YYYY" format later years also pass: for "2022-2023", a line in
                // "2023-2024" compares greater and is kept. The real date window is applied per
                // line below.
                var cashbookreceiptt = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == subgrpcode && string.Compare(c.Fy, financiallyear) >= 0).ToList();
                foreach (Application.Dal.DataModel.ReceiptDebitDetail item in cashbookreceiptt)
                {

                    commonvm cbr = new commonvm();
                    // ReceiptDate is stored as text and parsed for each line. A value that cannot
                    // be parsed throws and ends the request.
                    DateTime Receiptdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));


                    // The date condition tests Receiptdate, a local captured from the outer line,
                    // and not a column of the queried rows. It therefore admits either every line
                    // with this receipt number and Fy or none. Each lookup runs on the thread pool
                    // and is awaited before the next one starts, so the lookups stay sequential.
                    var cashbookreceipt = await Task.Run(() => db.ReceiptCreditDetails.Where(c => Receiptdate >= fdate && Receiptdate <= tdate && c.ReceiptNumber == item.ReceiptNumber && c.Fy == item.Fy).Select(c => c).FirstOrDefault());
                    var cashbookreceiptdeb = await Task.Run(() => db.ReceiptDebitDetails.Where(c => Receiptdate >= fdate && Receiptdate <= tdate && c.ReceiptNumber == item.ReceiptNumber && c.Fy == item.Fy).Select(c => c).FirstOrDefault());
                    var recint = item.ReceiptNumber.ToString();
                    // The attachment link and the file name are looked up separately, by the
                    // receipt number as text. With no attachment both stay null and the row is
                    // still added.
                    var reciept = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileBlobLink).FirstOrDefault();
                    var recieptname = db.recieptfolderdetails.Where(c => c.Recieptnumber == recint).Select(c => c.FileName).FirstOrDefault();

                    // A row is added only when a credit line was found, which also means the outer
                    // line's date is in range. The credit line supplies the amounts and party
                    // details; the debit line found above supplies only the debit account name.
                    if (cashbookreceipt != null)
                    {
                        // The display date is reparsed from the credit line's own date string.
                        // Rows therefore show the credit line's date but sort by the outer debit
                        // line's date.
                        DateTime RDate = DateTime.Parse(cashbookreceipt.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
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
                        // sortdate keeps the full parsed DateTime for ordering. ReceiptDate holds
                        // a display string from ToShortDateString, which follows the server's
                        // current culture.
                        cbr.sortdate = Receiptdate;
                        cbr.Reciept = reciept;
                        cbr.RecieptName = recieptname;
                        cbr.RemittanceDate = cashbookreceipt.RemittanceDate;
                        cbr.CreditBalance = CreditBalance;
                        cbr.DebitBalance = DebitBalance;
                        cbr.dropeningBalance = ob.DrOpeningBalance;
                        cbr.cropeningBalance = ob.CrOpeningBalance;
                        comm.Add(cbr);
                    }
                }
                // Pass 2 covers receipt lines that credit this account. They are reported through
                // the Pay* fields and paired with the debit line of the same receipt number and
                // Fy. The string Fy filter is the same as in pass 1.
                var cashbookpaymenttrec = db.ReceiptCreditDetails.Where(c => c.CreditToAccountId == subgrpcode && string.Compare(c.Fy, financiallyear) >= 0).ToList();
                foreach (Application.Dal.DataModel.ReceiptCreditDetail items in cashbookpaymenttrec)
                {
                    commonvm cbp = new commonvm();
                    DateTime Paymentdate = DateTime.Parse(items.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));

                    var cashbookpymnt = await Task.Run(() => db.ReceiptDebitDetails.Where(c => Paymentdate >= fdate && Paymentdate <= tdate && c.ReceiptNumber == items.ReceiptNumber && c.Fy == items.Fy).Select(c => c).FirstOrDefault());
                    // Here the credit line is the outer item itself, kept only when its own date
                    // is in range. It supplies the number, the credit account name and the amount
                    // written to PayDebitAmount.
                    var cashbookpymntcred = Paymentdate >= fdate && Paymentdate <= tdate ? items : null;
                    var payint = items.ReceiptNumber.ToString();
                    var voucher = db.recieptfolderdetails.Where(c => c.Recieptnumber == payint).Select(c => c.FileBlobLink).FirstOrDefault();
                    var vouchername = db.recieptfolderdetails.Where(c => c.Recieptnumber == payint).Select(c => c.FileName).FirstOrDefault();

                    // Both conditions test the same Paymentdate, so a found debit line means the
                    // date was in range and cashbookpymntcred holds the outer item.
                    if (cashbookpymnt != null)
                    {
                        // PaymentDate is formatted from the debit line's date string, while
                        // sortdate uses the outer credit line's parsed date.
                        DateTime pdatee = DateTime.Parse(cashbookpymnt.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));

                        cbp.PaymentDate = pdatee.ToShortDateString();
                        cbp.PaymentNumber = cashbookpymntcred.ReceiptNumber;
                        cbp.PayDebitByAccountId = cashbookpymnt.DebitByAccountId;
                        cbp.PayDebitByAccountName = cashbookpymnt.DebitByAccountName;
                        cbp.PayCreditToAccountName = cashbookpymntcred.CreditToAccountName;
                        cbp.PayDebitAmount = cashbookpymntcred.CreditAmount;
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
                        cbp.Voucher = voucher;
                        cbp.VoucherName = vouchername;
                        cbp.RemittanceDate = cashbookpymnt.RemittanceDate;
                        cbp.CreditBalance = CreditBalance;
                        cbp.DebitBalance = DebitBalance;
                        cbp.dropeningBalance = ob.DrOpeningBalance;
                        cbp.cropeningBalance = ob.CrOpeningBalance;
                        comm.Add(cbp);

                    }
                }//Creditamount=====================================================================
                // Pass 3 covers payment lines that credit this account. Each is paired by payment
                // number and Fy with the debit line, which supplies the party details and
                // deductionamount. Attachments come from paymentfolderdetails.
                var cashbookpaymentt = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == subgrpcode && string.Compare(c.Fy, financiallyear) >= 0).ToList();
                foreach (Application.Dal.DataModel.PaymentCreditDetail items in cashbookpaymentt)
                {
                    commonvm cbp = new commonvm();
                    DateTime Paymentdate = DateTime.Parse(items.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    // Both lookups repeat the captured-date test. For an in-range line they return
                    // the first debit line and the first credit line with the same payment number
                    // and Fy. If a payment has several credit lines, the first one returned gives
                    // the account name.
                    var cashbookpymnt = await Task.Run(() => db.PaymentDebitDetails.Where(c => Paymentdate >= fdate && Paymentdate <= tdate && c.PaymentNumber == items.PaymentNumber && c.Fy == items.Fy).Select(c => c).FirstOrDefault());
                    var cashbookpymntcred = await Task.Run(() => db.PaymentCreditDetails.Where(c => Paymentdate >= fdate && Paymentdate <= tdate && c.PaymentNumber == items.PaymentNumber && c.Fy == items.Fy).Select(c => c).FirstOrDefault());
                    var payint = items.PaymentNumber.ToString();
                    var voucher = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileBlobLink).FirstOrDefault();
                    var vouchername = db.paymentfolderdetails.Where(c => c.Paymentnumber == payint).Select(c => c.FileName).FirstOrDefault();


                    if (cashbookpymnt != null)
                    {
                        DateTime pdatee = DateTime.Parse(cashbookpymnt.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));

                        cbp.PaymentDate = pdatee.ToShortDateString();
                        cbp.PaymentNumber = cashbookpymnt.PaymentNumber;
                        cbp.PayDebitByAccountId = cashbookpymnt.DebitByAccountId;
                        cbp.PayDebitByAccountName = cashbookpymnt.DebitByAccountName;
                        cbp.PayCreditToAccountName = cashbookpymntcred.CreditToAccountName;

                        // The amount is the debit line's DebitAmount, while pass 2 writes the
                        // credit line's CreditAmount into this same field.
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
                        cbp.CreditBalance = CreditBalance;
                        cbp.DebitBalance = DebitBalance;
                        cbp.dropeningBalance = ob.DrOpeningBalance;
                        cbp.cropeningBalance = ob.CrOpeningBalance;
                        comm.Add(cbp);

                    }
                }
                //=================================Debit Amount=================================
                var cashbookpayreceiptt = db.PaymentDebitDetails.Where(c => c.DebitByAccountId == subgrpcode && string.Compare(c.Fy, financiallyear) >= 0).ToList();
                // Pass 4 covers payment lines that debit this account. They are shown through the
                // Rec* fields like pass 1, with the credit line of the same payment supplying the
                // amount and party details.
                foreach (Application.Dal.DataModel.PaymentDebitDetail item in cashbookpayreceiptt)
                {

                    commonvm cbr = new commonvm();
                    DateTime Receiptdate = DateTime.Parse(item.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));


                    var cashbookreceipt = await Task.Run(() => db.PaymentCreditDetails.Where(c => Receiptdate >= fdate && Receiptdate <= tdate && c.PaymentNumber == item.PaymentNumber && c.Fy == item.Fy).Select(c => c).FirstOrDefault());
                    var cashbookreceiptdeb = await Task.Run(() => db.PaymentDebitDetails.Where(c => Receiptdate >= fdate && Receiptdate <= tdate && c.PaymentNumber == item.PaymentNumber && c.Fy == item.Fy).Select(c => c).FirstOrDefault());
                    var recint = item.PaymentNumber.ToString();
                    var reciept = db.paymentfolderdetails.Where(c => c.Paymentnumber == recint).Select(c => c.FileBlobLink).FirstOrDefault();
                    var recieptname = db.paymentfolderdetails.Where(c => c.Paymentnumber == recint).Select(c => c.FileName).FirstOrDefault();
                    if (cashbookreceipt != null)
                    {
                        if (cashbookreceipt.PaymentNumber == 994)
                        {
                            cbr.ReceiptNumber = cashbookreceipt.PaymentNumber;

                        }

                        DateTime RDate = DateTime.Parse(cashbookreceipt.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                        var dateee = RDate.ToShortDateString();

                        // ReceiptNumber holds the payment number here, so these rows take part in
                        // the second sort key alongside the receipt rows.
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
                        cbr.dropeningBalance = ob.DrOpeningBalance;
                        cbr.cropeningBalance = ob.CrOpeningBalance;

                        comm.Add(cbr);
                    }
                }
                //Contra Entry Credit Details
                var cashbookcontra = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == subgroupid).ToList();
                // Pass 5 covers contra credit lines. These lines, and the contra debit lines
                // below, are matched on subgroupid (the raw request ID) and not on the
                // SubHeadCode. They have no Fy filter, only the date window.
                foreach (Application.Dal.DataModel.ContraEntryCreditDetail items in cashbookcontra)
                {
                    commonvm cbr = new commonvm();
                    // ContraEntryDate is already a nullable DateTime, so nothing is parsed. A null
                    // date makes both range comparisons false, so such lines produce no row.
                    DateTime? contradate = items.ContraEntryDate;


                    var cashbookcon = await Task.Run(() => db.ContraEntryDebitDetails.Where(c => contradate >= fdate && contradate <= tdate && c.ContraEntryNumber == items.ContraEntryNumber && c.DebitByAccountId == subgroupid).Select(c => c).FirstOrDefault());
                    var cashbookconcred = await Task.Run(() => db.ContraEntryCreditDetails.Where(c => contradate >= fdate && contradate <= tdate && c.ContraEntryNumber == items.ContraEntryNumber && c.CreditToAccountId == subgroupid).Select(c => c).FirstOrDefault());
                    var conint = items.ContraEntryNumber.ToString();

                    var voucher = db.contrafolderdetails.Where(c => c.Contranumber == conint).Select(c => c.FileBlobLink).FirstOrDefault();
                    var vouchername = db.contrafolderdetails.Where(c => c.Contranumber == conint).Select(c => c.FileName).FirstOrDefault();

                    if (cashbookconcred != null)
                    {
                        DateTime? RDate = cashbookconcred.ContraEntryDate;
                        // Convert.ToString on the boxed nullable date gives the full date and time
                        // in the current culture, unlike the short date strings of the receipt and
                        // payment passes.
                        var dateee = Convert.ToString(RDate);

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
                        cbr.dropeningBalance = ob.DrOpeningBalance;
                        cbr.cropeningBalance = ob.CrOpeningBalance;
                        // VoucherType is set only by the contra and journal passes; receipt and
                        // payment rows leave it at its default.
                        cbr.VoucherType = cashbookconcred.VoucherType;
                        comm.Add(cbr);
                    }
                }
                //Contra Entry Debit Details
                var cashbookcontradeb = db.ContraEntryDebitDetails.Where(c => c.DebitByAccountId == subgroupid).ToList();
                // Pass 6 covers contra debit lines, reported through the Pay* fields. The debit
                // line is found again by contra number and the raw request ID.
                foreach (Application.Dal.DataModel.ContraEntryDebitDetail items in cashbookcontradeb)
                {
                    commonvm cbp = new commonvm();
                    DateTime? contradate = items.ContraEntryDate;
                    var cashbookcon = await Task.Run(() => db.ContraEntryDebitDetails.Where(c => contradate >= fdate && contradate <= tdate && c.ContraEntryNumber == items.ContraEntryNumber && c.DebitByAccountId == subgroupid).Select(c => c).FirstOrDefault());
                    var cashbookconcred = await Task.Run(() => db.ContraEntryCreditDetails.Where(c => contradate >= fdate && contradate <= tdate && c.ContraEntryNumber == items.ContraEntryNumber && c.CreditToAccountId == subgroupid).Select(c => c).FirstOrDefault());
                    var conint = items.ContraEntryNumber.ToString();

                    var voucher = db.contrafolderdetails.Where(c => c.Contranumber == conint).Select(c => c.FileBlobLink).FirstOrDefault();
                    var vouchername = db.contrafolderdetails.Where(c => c.Contranumber == conint).Select(c => c.FileName).FirstOrDefault();

                    if (cashbookcon != null)
                    {

                        DateTime? RDate = cashbookcon.ContraEntryDate;
                        var dateee = Convert.ToString(RDate);

                        cbp.PaymentDate = dateee;
                        cbp.PaymentNumber = cashbookcon.ContraEntryNumber;
                        cbp.PayDebitByAccountId = cashbookcon.DebitByAccountId;
                        cbp.PayDebitByAccountName = cashbookcon.DebitByAccountName;
                        cbp.PayDebitAmount = cashbookcon.DebitAmount;
                        cbp.DebitAccountCurrentBalance = cashbookcon.DebitAccountCurrentBalance;
                        cbp.Narration = cashbookcon.Narration;
                        cbp.sortdate = RDate;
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
                        cbp.CreditBalance = CreditBalance;
                        cbp.DebitBalance = DebitBalance;
                        cbp.dropeningBalance = ob.DrOpeningBalance;
                        cbp.cropeningBalance = ob.CrOpeningBalance;
                        cbp.VoucherType = cashbookcon.VoucherType;
                        comm.Add(cbp);

                    }
                }
                //journal entry
                var journalCr = db.JournalEntryCreditDetails.Where(c => c.CreditToAccountId == subgrpcode).ToList();
                // Pass 7 covers journal credit lines for the SubHeadCode, with no Fy filter.
                // JournalEntryDate is text and is parsed with en-IN like the receipt and payment
                // dates.
                foreach (Application.Dal.DataModel.JournalEntryCreditDetail items in journalCr)
                {
                    commonvm cbr = new commonvm();
                    DateTime jedate = DateTime.Parse(items.JournalEntryDate, CultureInfo.CreateSpecificCulture("en-IN"));


                    var jedeb = await Task.Run(() => db.JournalEntryDebitDetails.Where(c => jedate >= fdate && jedate <= tdate && c.JournalEntryNumber == items.JournalEntryNumber && c.DebitByAccountId == subgrpcode).Select(c => c).FirstOrDefault());
                    var jecred = await Task.Run(() => db.JournalEntryCreditDetails.Where(c => jedate >= fdate && jedate <= tdate && c.JournalEntryNumber == items.JournalEntryNumber && c.CreditToAccountId == subgrpcode).Select(c => c).FirstOrDefault());
                    var jeidint = items.JournalEntryNumber.ToString();

                    // Journal credit rows carry no attachment and no party details: only amount,
                    // balance, narration and voucher type.
                    if (jecred != null)
                    {
                        DateTime? RDate = jedate;
                        var dateee = Convert.ToString(RDate);
                        cbr.ReceiptDate = dateee;
                        cbr.ReceiptNumber = jecred.JournalEntryNumber;
                        cbr.RecCreditToAccountId = jecred.CreditToAccountId;
                        cbr.RecCreditToAccountName = jecred.CreditToAccountName;
                        cbr.RecCreditAmount = jecred.CreditAmount;
                        cbr.CreditAccountCurrentBalance = jecred.CreditAccountCurrentBalance;
                        cbr.Narration = jecred.Narration;
                        cbr.sortdate = jedate;
                        cbr.CreditBalance = CreditBalance;
                        cbr.DebitBalance = DebitBalance;
                        cbr.dropeningBalance = ob.DrOpeningBalance;
                        cbr.cropeningBalance = ob.CrOpeningBalance;
                        cbr.VoucherType = jecred.VoucherType;
                        comm.Add(cbr);
                    }
                }


                var journalDr = db.JournalEntryDebitDetails.Where(c => c.DebitByAccountId == subgrpcode).ToList();
                // Pass 8 covers journal debit lines, shown through the Pay* fields. Their
                // attachment link and name are looked up in contrafolderdetails by the journal
                // number as text.
                foreach (Application.Dal.DataModel.JournalEntryDebitDetail items in journalDr)
                {
                    commonvm cbp = new commonvm();
                    DateTime jedate = DateTime.Parse(items.JournalEntryDate, CultureInfo.CreateSpecificCulture("en-IN"));

                    var jedeb = await Task.Run(() => db.JournalEntryDebitDetails.Where(c => jedate >= fdate && jedate <= tdate && c.JournalEntryNumber == items.JournalEntryNumber && c.DebitByAccountId == subgrpcode).Select(c => c).FirstOrDefault());
                    var jecred = await Task.Run(() => db.JournalEntryCreditDetails.Where(c => jedate >= fdate && jedate <= tdate && c.JournalEntryNumber == items.JournalEntryNumber && c.CreditToAccountId == subgrpcode).Select(c => c).FirstOrDefault());
                    var conint = items.JournalEntryNumber.ToString();

                    var voucher = db.contrafolderdetails.Where(c => c.Contranumber == conint).Select(c => c.FileBlobLink).FirstOrDefault();
                    var vouchername = db.contrafolderdetails.Where(c => c.Contranumber == conint).Select(c => c.FileName).FirstOrDefault();

                    if (jedeb != null)
                    {
                        DateTime? RDate = jedate;
                        var dateee = Convert.ToString(RDate);

                        cbp.PaymentDate = dateee;
                        cbp.PaymentNumber = jedeb.JournalEntryNumber;
                        cbp.PayDebitByAccountId = jedeb.DebitByAccountId;
                        cbp.PayDebitByAccountName = jedeb.DebitByAccountName;
                        cbp.PayDebitAmount = jedeb.DebitAmount;
                        cbp.DebitAccountCurrentBalance = jedeb.DebitAccountCurrentBalance;
                        cbp.Narration = jedeb.Narration;
                        cbp.sortdate = jedate;
                        cbp.Voucher = voucher;
                        cbp.VoucherName = vouchername;
                        cbp.CreditBalance = CreditBalance;
                        cbp.DebitBalance = DebitBalance;
                        cbp.dropeningBalance = ob.DrOpeningBalance;
                        cbp.cropeningBalance = ob.CrOpeningBalance;
                        cbp.VoucherType = jedeb.VoucherType;
                        comm.Add(cbp);
                    }
                }
                // When no pass produced a row, one placeholder row with null voucher fields is
                // added. The response then still carries the balance queries and the opening
                // balances.
                if (comm.Count == 0)
                {
                    commonvm cbp = new commonvm();

                    DateTime? RDate = null;
                    // A null date converts to an empty string, so PaymentDate is empty and
                    // sortdate stays null.
                    var dateee = Convert.ToString(RDate);

                    cbp.PaymentDate = dateee;
                    cbp.PaymentNumber = null;
                    cbp.PayDebitByAccountId = null;
                    cbp.PayDebitByAccountName = null;
                    cbp.PayDebitAmount = null;
                    cbp.DebitAccountCurrentBalance = null;
                    cbp.Narration = null;
                    cbp.sortdate = RDate;
                    cbp.address = null;
                    cbp.adharnum = null;
                    cbp.areapin = null;
                    cbp.mobnum = null;
                    cbp.pannum = null;
                    cbp.name = null;
                    cbp.email = null;
                    cbp.modeofpayment = null;
                    cbp.Voucher = null;
                    cbp.VoucherName = null;
                    cbp.CreditBalance = CreditBalance;
                    cbp.DebitBalance = DebitBalance;
                    cbp.dropeningBalance = ob.DrOpeningBalance;
                    cbp.cropeningBalance = ob.CrOpeningBalance;
                    cbp.VoucherType = null;
                    comm.Add(cbp);

                }

                // Rows from all passes are merged by sortdate and then ReceiptNumber. With the
                // default comparer, a null sortdate sorts first. Rows that set only PaymentNumber
                // share the default ReceiptNumber, and because OrderBy is stable they keep their
                // pass order within the same date.
                var cashbookpymt1 = await Task.Run(() => comm.OrderBy(s => s.sortdate).ThenBy(s => s.ReceiptNumber).ToList());

                // Ok wraps the sorted list in a 200 response for the Web API formatter to
                // serialize.
                return Ok(cashbookpymt1);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

    }
}
