/*
 * Builds a trial balance as a three-level tree of major groups, minor groups and subheads, with
 * opening and closing debit and credit figures at each level. The date range runs from a date
 * derived from the financialYear header to either the posted todate or a date derived from the
 * financialYear1 header. For each subhead it reloads receipt, payment, journal and contra debit
 * and credit lines. It keeps the lines in range and in the header's financial year, and routes
 * each amount into a debit or credit bucket according to its source. Subhead figures are summed
 * into minor group totals, and those are netted onto one side per major group before the list is
 * returned.
 */
using Application.Bal.Interfaces;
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
        public partial class TrailBalanceVM
        {
            /// <summary>
            /// Optional end of the report range. When it is null, the action falls back to the
            /// financialYear1 header.
            /// </summary>
            public DateTime? todate { get; set; }
        }
        /// <summary>
        /// Request shape with a branch, a financial year number and a from/to range held as
        /// unparsed strings. The trial balance action below takes its inputs from TrailBalanceVM
        /// and the request headers instead.
        /// </summary>
        public class tbl_OBCBDateWiseVM
        {
            public int branchId { get; set; }
            public int financialyr { get; set; }
            public string fromdate { get; set; }
            public string todate { get; set; }
        }

        /// <summary>
        /// Same four fields as tbl_OBCBDateWiseVM: branch, financial year number and a string date
        /// range, so any date parsing happens wherever the values are consumed.
        /// </summary>
        public class pandl
        {
            public int branchId { get; set; }

            public int financialyr { get; set; }

            public string fromdate { get; set; }

            public string todate { get; set; }

        }

        /// <summary>
        /// Ledger lookup request. subgroupid is a string while branchId is an int, and both ends of
        /// the range are unparsed strings.
        /// </summary>
        public class getledgers
        {
            public string subgroupid { get; set; }
            public int branchId { get; set; }
            public string ToDate { get; set; }
            public string FromDate { get; set; }
        }

        /// <summary>
        /// One contra entry row with its credit and debit accounts and amounts. The date and both
        /// amounts are nullable, so a missing value stays null rather than becoming zero.
        /// </summary>
        public class Contraentrylist
        {
            public string ContraEntryNumber { get; set; }
            public string Creditaccount { get; set; }
            public string narration { get; set; }
            public DateTime? ContraEntryDate { get; set; }
            public decimal? Creditamount { get; set; }
            public string Debitaccount { get; set; }
            public decimal? Debitamount { get; set; }
            public string ContraName { get; set; }
            public string Contra { get; set; }
        }

        /// <summary>
        /// POST action returning TrialBalanceData entries for major groups 1, 2, 3, 4 and 6, in
        /// that order. Nothing inside it is awaited, so it runs to completion synchronously despite
        /// the async signature.
        /// </summary>
        [System.Web.Http.HttpPost]
        [System.Web.Http.Route("Report/TrialBalanceReports")]
        public async Task<IHttpActionResult> TrialBalanceReports(TrailBalanceVM tb)
        {
            // GetValues throws InvalidOperationException when the header is absent, so
            // financialYear is required. Its first value is passed to Convert.ToInt32 in every
            // financial-year filter below, so a non-numeric value fails the request with a
            // FormatException.
            string finyr = Request.Headers.GetValues("financialYear").First();

            var subheads =  _subhead.SelectAll();
            List<TrialBalanceData> trialbalancedatainfo = new List<TrialBalanceData>();
            // The major group ids are fixed in this string. Id 5 is not in it, so minor groups
            // under that id never appear in the result.
            foreach (var majorids in "1,2,3,4,6".Split(','))
            {
                // Minor groups are matched on MajorGroupId. With no match, the major entry is
                // still added with an empty MinorHead list. Its totals sum to 0, which leads to
                // openingCredit 0, closingDebit null and closingCredit 0 further down.
                var minods = _minor.SelectAll().Where(m => m.MajorGroupId == Convert.ToInt32(majorids)).ToList();

                // FirstOrDefault returns null when no major group has this id, and reading
                // GroupName then throws NullReferenceException. Each id in the fixed list must
                // therefore exist in _major.Details.Data.
                var major = _major.Details.Data.Where(m => m.Id == Convert.ToInt32(majorids)).FirstOrDefault().GroupName;
                List<MinorheadListDataTB> minorheadTbdata = new List<MinorheadListDataTB>();
                foreach (var minorGroup in minods)
                {
                    string submajorid = majorids + minorGroup.Id;

                    List<SubheadListDataTB> subheadTbdata = new List<SubheadListDataTB>();
                    DateTime? fdate, tdate;
                    DateTime? endDate, startDate;
                    // The financialYear header value serves two roles: NonFormatDate turns it into
                    // the range start here, while finyr uses it as the year number for FinancialYr
                    // matching. These dates are recomputed for every minor group and come out the
                    // same each time.
                    fdate = NonFormatDate(Request.Headers.GetValues("financialYear").First());
                    // A posted todate takes precedence over the financialYear1 header. If the body
                    // is null, tb?. yields null and the header is used. Because ?? short-circuits,
                    // financialYear1 is read only when no todate is posted.
                    tdate = tb?.todate ?? NonFormatDate(Request.Headers.GetValues("financialYear1").First());
                    // Convert.ToDateTime turns a null DateTime? into DateTime.MinValue. Taking
                    // .Date drops any time of day, so a todate posted with a time still covers
                    // entries on that day, whose parsed dates sit at midnight.
                    fdate = Convert.ToDateTime(fdate).Date;
                    tdate = Convert.ToDateTime(tdate).Date;
                    // startDate and endDate hold the same days as fdate and tdate. The loops below
                    // test each line against them to choose between the closing columns (inside
                    // the range) and the opening columns (outside it).
                    endDate = Convert.ToDateTime(tdate);
                    startDate = Convert.ToDateTime(fdate);

                    var subheadlist = _subhead.SelectAll().FindAll(s => s.MinorGroupId == minorGroup.Id);


                    foreach (var subhead in subheadlist)
                    {

                        var subheadcodeId = subhead.Id.ToString();

                        // Ledger lines identify a subhead by one concatenated string: the major
                        // id, then the minor id unpadded, then the subhead id padded to four
                        // digits. Major 1, minor 2, subhead 7 gives "120007"; minor 12 gives
                        // "1120007". Matching below uses exact string equality, so stored
                        // SubHeadId values must follow this layout.
                        var subheadid = majorids + minorGroup.Id + subhead.Id.ToString().PadLeft(4, '0');

                        decimal? subheadcodeopeningDebitAmount;
                        decimal? subheadcodeopeningCreditAmount;
                        decimal? subheadcodeclosingDebitAmount;
                        decimal? subheadcodeclosingCreditAmount;
                        // The four accumulators start at 0. Adding a line whose amount is null
                        // makes the lifted sum null, and it stays null for the rest of this
                        // subhead.
                        subheadcodeopeningDebitAmount = 0;
                        subheadcodeopeningCreditAmount = 0;
                        subheadcodeclosingDebitAmount = 0;
                        subheadcodeclosingCreditAmount = 0;

                        // Receipt and payment lines keep their dates as "dd-MM-yyyy" strings. A
                        // stored date in any other form makes ParseExact throw FormatException,
                        // which fails the whole request. The range is inclusive at both ends, and
                        // the full table is reread for every subhead.
                        var receiptdebitdetaillist = _receiptdebit.SelectAll().Where(c => (DateTime.ParseExact(c.ReceiptDate, "dd-MM-yyyy", CultureInfo.InvariantCulture) >= fdate && DateTime.ParseExact(c.ReceiptDate, "dd-MM-yyyy", CultureInfo.InvariantCulture) <= tdate)).ToList();

                        // Only lines whose FinancialYr equals the header's year number are kept,
                        // in addition to the date filter.
                        receiptdebitdetaillist = receiptdebitdetaillist.FindAll(c => c.FinancialYr == Convert.ToInt32(finyr)).ToList();

                        // This subhead row supplies the name used in the cashbook heads and the
                        // Id, name and code of the result row. It is dereferenced without a null
                        // check, so the Id must exist in _subhead.Details.Data.
                        var subheaddetails = _subhead.Details.Data.Where(s => s.Id == Convert.ToInt64(subheadcodeId)).FirstOrDefault();

                        var receiptdebitopening = receiptdebitdetaillist.FindAll(r => r.SubHeadId == subheadid).Sum(c => c.DebitAmount);
                      

                        var receiptcreditdetaillist = _receiptcredit.SelectAll().Where(c => (DateTime.ParseExact(c.ReceiptDate, "dd-MM-yyyy", CultureInfo.InvariantCulture) >= fdate && DateTime.ParseExact(c.ReceiptDate, "dd-MM-yyyy", CultureInfo.InvariantCulture) <= tdate)).ToList();

                        receiptcreditdetaillist = receiptcreditdetaillist.FindAll(c => c.FinancialYr == Convert.ToInt32(finyr)).ToList();

                        

                        var receiptcreditopening = receiptcreditdetaillist.FindAll(r => r.SubHeadId == subheadid).Sum(c => c.CreditAmount);
                      

                        var paymentcreditdetaillist = _paymentcredit.SelectAll().Where(c => (DateTime.ParseExact(c.PaymentDate, "dd-MM-yyyy", CultureInfo.InvariantCulture) >= fdate && DateTime.ParseExact(c.PaymentDate, "dd-MM-yyyy", CultureInfo.InvariantCulture) <= tdate)).ToList();

                        paymentcreditdetaillist = paymentcreditdetaillist.FindAll(c => c.FinancialYr == Convert.ToInt32(finyr)).ToList();

                      

                        var paymentcreditopening = paymentcreditdetaillist.FindAll(r => r.SubHeadId == subheadid).Sum(c => c.CreditAmount);
                       

                        var paymentdebitdetaillist = _paymentdebit.SelectAll().Where(c => (DateTime.ParseExact(c.PaymentDate, "dd-MM-yyyy", CultureInfo.InvariantCulture) >= fdate && DateTime.ParseExact(c.PaymentDate, "dd-MM-yyyy", CultureInfo.InvariantCulture) <= tdate)).ToList();

                        paymentdebitdetaillist = paymentdebitdetaillist.FindAll(c => c.FinancialYr == Convert.ToInt32(finyr)).ToList();

                        
                        var paymentdebitopening = paymentdebitdetaillist.FindAll(r => r.SubHeadId == subheadid).Sum(c => c.DebitAmount);




                        // Journal and contra lines store dates as "yyyy-MM-dd" instead. endDate is
                        // the same day as tdate, so the range matches the receipt and payment
                        // filters.
                        var journalentrycreditlist = _journalentrycredit.SelectAll().Where(c => (DateTime.ParseExact(c.JournalEntryDate, "yyyy-MM-dd", CultureInfo.InvariantCulture) >= fdate && DateTime.ParseExact(c.JournalEntryDate, "yyyy-MM-dd", CultureInfo.InvariantCulture) <= endDate)).ToList();

                        journalentrycreditlist = journalentrycreditlist.FindAll(c => c.FinancialYr == Convert.ToInt32(finyr)).ToList();

                      
                        var journalentrycrediOpening = journalentrycreditlist.FindAll(r => r.SubHeadId == subheadid).Sum(c => c.CreditAmount);
                      

                        var journalentrydebitlist = _journalentrydebit.SelectAll().Where(c => (DateTime.ParseExact(c.JournalEntryDate, "yyyy-MM-dd", CultureInfo.InvariantCulture) >= fdate && DateTime.ParseExact(c.JournalEntryDate, "yyyy-MM-dd", CultureInfo.InvariantCulture) <= endDate)).ToList();

                        journalentrydebitlist = journalentrydebitlist.FindAll(c => c.FinancialYr == Convert.ToInt32(finyr)).ToList();
                        var journalentrydebitOpening = journalentrydebitlist.FindAll(r => r.SubHeadId == subheadid).Sum(c => c.DebitAmount);

                        var contraentrycreditlist = _contraentrycredit.SelectAll().Where(c => (DateTime.ParseExact(c.ContraEntryDate, "yyyy-MM-dd", CultureInfo.InvariantCulture) >= fdate && DateTime.ParseExact(c.ContraEntryDate, "yyyy-MM-dd", CultureInfo.InvariantCulture) <= endDate)).ToList();

                        contraentrycreditlist = contraentrycreditlist.FindAll(c => c.FinancialYr == Convert.ToInt32(finyr)).ToList();

                        

                        var contraentrycreditOpening = contraentrycreditlist.FindAll(r => r.SubHeadId == subheadid).Sum(c => c.CreditAmount);
                       

                        var contraentrydebitlist = _contraentrydebit.SelectAll().Where(c => (DateTime.ParseExact(c.ContraEntryDate, "yyyy-MM-dd", CultureInfo.InvariantCulture) >= fdate && DateTime.ParseExact(c.ContraEntryDate, "yyyy-MM-dd", CultureInfo.InvariantCulture) <= endDate)).ToList();


                        contraentrydebitlist = contraentrydebitlist.FindAll(c => c.FinancialYr == Convert.ToInt32(finyr)).ToList();
                        var contraentrydebitOpening = contraentrydebitlist.FindAll(r => r.SubHeadId == subheadid).Sum(c => c.DebitAmount);

                        // A single cashbook object is overwritten for each matching line. After
                        // the loop it holds the last line's number, date and heads, plus the
                        // running total from totalgrid. For lines of 100 then 250, it ends with
                        // the second receipt's number and CreditAmount 350.
                        var cashbook = new CashbookReceipt();
                        decimal? totalgrid = 0;
                        foreach (var receiptdatadebit in receiptdebitdetaillist.FindAll(r => r.SubHeadId == subheadid))
                        {
                            totalgrid = (totalgrid + receiptdatadebit.DebitAmount);
                            cashbook.DebitHead = subheaddetails.SubHeadName;
                            cashbook.ReceiptNumber = receiptdatadebit.ReceiptNumber;
                            cashbook.ReceiptDate = receiptdatadebit.ReceiptDate;

                            DateTime dt = DateTime.ParseExact(receiptdatadebit.ReceiptDate, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                            cashbook.changedate = dt;
                            cashbook.CreditAmount = totalgrid;
                            cashbook.CreditHead = "NA";
                            cashbook.DebitAmount = 0;
                            // Receipt debit amounts feed the subhead's credit columns: closing
                            // when the date lies in startDate..endDate inclusive, opening
                            // otherwise. A debit of 500 dated inside the range adds 500 to
                            // subheadcodeclosingCreditAmount.
                            if (dt >= startDate && dt <= endDate)
                            {
                                subheadcodeclosingCreditAmount = subheadcodeclosingCreditAmount + receiptdatadebit.DebitAmount;
                            }
                            else
                            {
                                subheadcodeopeningCreditAmount = subheadcodeopeningCreditAmount + receiptdatadebit.DebitAmount;
                            }
                        }
                        // Called after the loop even when no line matched. In that case the object
                        // reaches the call with none of its fields set here.
                        remainingrecpts(cashbook);
                        var cashbook2 = new CashbookPayment();
                        decimal? totalgrid2 = 0;
                        // Payment credit lines cross sides the other way: their CreditAmount lands
                        // in the subhead's debit columns, and cashbook2 carries the running total
                        // as DebitAmount.
                        foreach (var paymentcreditdata in paymentcreditdetaillist.FindAll(r => r.SubHeadId == subheadid))
                        {
                            totalgrid2 = (totalgrid2 + paymentcreditdata.CreditAmount);
                            cashbook2.CreditHead = subheaddetails.SubHeadName;
                            cashbook2.PaymentNumber = paymentcreditdata.PaymentNumber;
                            cashbook2.PaymentDate = paymentcreditdata.PaymentDate;
                            DateTime dt2 = DateTime.ParseExact(paymentcreditdata.PaymentDate, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                            cashbook2.changedate = dt2;
                            cashbook2.DebitAmount = totalgrid2;
                            cashbook2.DebitHead = "NA";
                            cashbook2.CreditAmount = 0;

                            if (dt2 >= startDate && dt2 <= endDate)
                            {
                                subheadcodeclosingDebitAmount = subheadcodeclosingDebitAmount + paymentcreditdata.CreditAmount;
                            }
                            else
                            {
                                subheadcodeopeningDebitAmount = subheadcodeopeningDebitAmount + paymentcreditdata.CreditAmount;
                            }
                        }
                        remainingpayment(cashbook2);

                        var cashbook3 = new CashbookReceipt();
                        decimal? totalgrid3 = 0;
                        // Receipt credit lines also swap sides: CreditAmount adds to the debit
                        // columns, and cashbook3 shows the subhead as CreditHead with the running
                        // total as DebitAmount.
                        foreach (var receiptdata in receiptcreditdetaillist.FindAll(r => r.SubHeadId == subheadid))
                        {
                            totalgrid3 = (totalgrid3 + receiptdata.CreditAmount);
                            cashbook3.DebitHead = "NA";
                            cashbook3.ReceiptNumber = receiptdata.ReceiptNumber;
                            cashbook3.ReceiptDate = receiptdata.ReceiptDate;

                            DateTime dt = DateTime.ParseExact(receiptdata.ReceiptDate, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                            cashbook3.changedate = dt;
                            cashbook3.CreditAmount = 0;
                            cashbook3.CreditHead = subheaddetails.SubHeadName;
                            cashbook3.DebitAmount = totalgrid3;

                            if (dt >= startDate && dt <= endDate)
                            {
                                subheadcodeclosingDebitAmount = subheadcodeclosingDebitAmount + receiptdata.CreditAmount;
                            }
                            else
                            {
                                subheadcodeopeningDebitAmount = subheadcodeopeningDebitAmount + receiptdata.CreditAmount;
                            }

                        }
                        remainingrecpts(cashbook3);


                        var cashbook4 = new CashbookPayment();
                        decimal? totalgrid4 = 0;
                        // Payment debit lines add their DebitAmount to the credit columns, with
                        // the subhead as the DebitHead of cashbook4.
                        foreach (var paymentdata in paymentdebitdetaillist.FindAll(r => r.SubHeadId == subheadid))
                        {
                            totalgrid4 = (totalgrid4 + paymentdata.DebitAmount);
                            cashbook4.CreditHead = "NA";
                            cashbook4.PaymentNumber = paymentdata.PaymentNumber;
                            cashbook4.PaymentDate = paymentdata.PaymentDate;
                            DateTime dt = DateTime.ParseExact(paymentdata.PaymentDate, "dd-MM-yyyy", CultureInfo.InvariantCulture);
                            cashbook4.changedate = dt;
                            cashbook4.DebitAmount = 0;
                            cashbook4.CreditAmount = totalgrid4;
                            cashbook4.DebitHead = subheaddetails.SubHeadName;
                            if (dt >= startDate && dt <= endDate)
                            {
                                subheadcodeclosingCreditAmount = subheadcodeclosingCreditAmount + paymentdata.DebitAmount;
                            }
                            else
                            {
                                subheadcodeopeningCreditAmount = subheadcodeopeningCreditAmount + paymentdata.DebitAmount;
                            }
                        }

                        remainingpayment(cashbook4);

                        var cashbook5 = new CashbookPayment();
                        decimal? totalgrid5 = 0;
                        // Contra credit amounts add to the debit columns. This cashbook goes to
                        // remainingcontra rather than remainingpayment.
                        foreach (var contraentrycreditdata in contraentrycreditlist.FindAll(r => r.SubHeadId == subheadid))
                        {
                            totalgrid5 = (totalgrid5 + contraentrycreditdata.CreditAmount);

                            cashbook5.CreditHead = subheaddetails.SubHeadName;
                            cashbook5.ContraEntryNumber = contraentrycreditdata.ContraEntryNumber;
                            cashbook5.ContraEntryDate = contraentrycreditdata.ContraEntryDate;

                            // Convert.ToDateTime parses with the current culture, not the fixed
                            // "yyyy-MM-dd" format of the filter above. The opening/closing choice
                            // here therefore relies on that culture reading the stored string as
                            // the same day.
                            DateTime dt = Convert.ToDateTime(contraentrycreditdata.ContraEntryDate);
                            cashbook5.changedate = dt;
                            cashbook5.DebitAmount = 0;
                            cashbook5.DebitHead = "NA";
                            cashbook5.CreditAmount = totalgrid5;
                            if (dt >= startDate && dt <= endDate)
                            {
                                subheadcodeclosingDebitAmount = subheadcodeclosingDebitAmount + contraentrycreditdata.CreditAmount;
                            }
                            else
                            {
                                subheadcodeopeningDebitAmount = subheadcodeopeningDebitAmount + contraentrycreditdata.CreditAmount;
                            }
                        }
                        remainingcontra(cashbook5);

                        var cashbook6 = new CashbookPayment();

                        decimal? totalgrid6 = 0;
                        // Contra debit amounts add to the credit columns, mirroring the contra
                        // credit loop above.
                        foreach (var contraentrydebitdata in contraentrydebitlist.FindAll(r => r.SubHeadId == subheadid))
                        {
                            totalgrid6 = (totalgrid6 + contraentrydebitdata.DebitAmount);

                            cashbook6.CreditHead = "NA";
                            cashbook6.ContraEntryNumber = contraentrydebitdata.ContraEntryNumber;
                            cashbook6.ContraEntryDate = contraentrydebitdata.ContraEntryDate;

                            DateTime dt = Convert.ToDateTime(contraentrydebitdata.ContraEntryDate);
                            cashbook6.changedate = dt;
                            cashbook6.CreditAmount = 0;
                            cashbook6.DebitHead = subheaddetails.SubHeadName;
                            cashbook6.DebitAmount = totalgrid6;
                            if (dt >= startDate && dt <= endDate)
                            {
                                subheadcodeclosingCreditAmount = subheadcodeclosingCreditAmount + contraentrydebitdata.DebitAmount;
                            }
                            else
                            {
                                subheadcodeopeningCreditAmount = subheadcodeopeningCreditAmount + contraentrydebitdata.DebitAmount;
                            }
                        }
                        remainingcontra(cashbook6);

                  

                        var cashbook7= new CashbookPayment();
                        decimal? totalgrid7 = 0;
                        // Journal credit amounts add to the debit columns. This cashbook goes to
                        // remainingpayment, the same call used for payment lines.
                        foreach (var journalentrycreditdata in journalentrycreditlist.FindAll(r => r.SubHeadId == subheadid))
                        {
                            totalgrid7 = (totalgrid7 + journalentrycreditdata.CreditAmount);
                            cashbook7.CreditHead = subheaddetails.SubHeadName;
                            cashbook7.JournalEntryNumber = journalentrycreditdata.JournalEntryNumber;
                            cashbook7.JournalEntryDate = journalentrycreditdata.JournalEntryDate;
                            DateTime dt = Convert.ToDateTime(journalentrycreditdata.JournalEntryDate);
                            cashbook7.changedate = dt;
                            cashbook7.DebitAmount = 0;
                            cashbook7.DebitHead = "NA";
                            cashbook7.CreditAmount = totalgrid7;
                            

                            if (dt >= startDate && dt <= endDate)
                            {
                                subheadcodeclosingDebitAmount = subheadcodeclosingDebitAmount + journalentrycreditdata.CreditAmount;
                            }
                            else
                            {
                                subheadcodeopeningDebitAmount = subheadcodeopeningDebitAmount + journalentrycreditdata.CreditAmount;
                            }
                        }
                        remainingpayment(cashbook7);

                        var cashbook8 = new CashbookPayment();
                        decimal? totalgrid9 = 0;
                        // Journal debit amounts add to the credit columns. The running total is
                        // kept in totalgrid9 and ends up as cashbook8.DebitAmount.
                        foreach (var journalentrydebitdata in journalentrydebitlist.FindAll(r => r.SubHeadId == subheadid))
                        {
                            totalgrid9 = (totalgrid9 + journalentrydebitdata.DebitAmount);
                            cashbook8.CreditHead = "NA";
                            cashbook8.JournalEntryNumber = journalentrydebitdata.JournalEntryNumber;
                            cashbook8.JournalEntryDate = journalentrydebitdata.JournalEntryDate;
                            DateTime dt = Convert.ToDateTime(journalentrydebitdata.JournalEntryDate);
                            cashbook8.changedate = dt;
                            cashbook8.DebitAmount = totalgrid9;
                            cashbook8.DebitHead = subheaddetails.SubHeadName;
                            cashbook8.CreditAmount = 0;

                            if (dt >= startDate && dt <= endDate)
                            {
                                subheadcodeclosingCreditAmount = subheadcodeclosingCreditAmount + journalentrydebitdata.DebitAmount;
                            }
                            else
                            {
                                subheadcodeopeningCreditAmount = subheadcodeopeningCreditAmount + journalentrydebitdata.DebitAmount;
                            }
                        }
                        remainingpayment(cashbook8);

                        // One row is added per subhead, including subheads with no matching lines,
                        // which appear with all four figures at zero.
                        subheadTbdata.Add(new SubheadListDataTB
                        {
                            Id = subheaddetails.Id,
                            SubHeadName = subheaddetails.SubHeadName,
                            SubHeadCode = subheaddetails.SubHeadCode,
                            openingDebit = subheadcodeopeningDebitAmount,
                            openingCredit = subheadcodeopeningCreditAmount,
                            closingDebit = subheadcodeclosingDebitAmount,
                            closingCredit = subheadcodeclosingCreditAmount
                        });
                    }
                   
                    // Sum over decimal? skips null entries and returns 0 for an empty list, so a
                    // minor group without subheads gets zero totals rather than null.
                    var totalsubheadopenigDebit = subheadTbdata.Select(x => x.openingDebit).Sum();
                    var totalsubheadopenigCredit = subheadTbdata.Select(x => x.openingCredit).Sum();
                    var totalsubheadclosingDebit = subheadTbdata.Select(x => x.closingDebit).Sum();
                    var totalsubheadclosingCredit = subheadTbdata.Select(x => x.closingCredit).Sum();

                    minorheadTbdata.Add(new MinorheadListDataTB
                    {
                        Id = minorGroup.Id,
                        MinorHeadName = minorGroup.GroupName,
                        MinoreadCode = minorGroup.GroupCode,
                        Subhead = subheadTbdata,
                        totalsubheadopeningDebit = totalsubheadopenigDebit,
                        totalsubheadopeningCredit = totalsubheadopenigCredit,
                        totalsubheadclosingDebit = totalsubheadclosingDebit,
                        totalsubheadclosingCredit = totalsubheadclosingCredit,
                    });

                }
              
                // Major-level totals add up the minor group totals the same way. The minor groups
                // keep their own unnetted figures inside MinorHead.
                var totalminorheadopenigDebit = minorheadTbdata.Select(x => x.totalsubheadopeningDebit).Sum();
                var totalminorheadopenigCredit = minorheadTbdata.Select(x => x.totalsubheadopeningCredit).Sum();
                var totalminorheadclosingDebit = minorheadTbdata.Select(x => x.totalsubheadclosingDebit).Sum();
                var totalminorheadclosingCredit = minorheadTbdata.Select(x => x.totalsubheadclosingCredit).Sum();

                // Opening figures are netted onto one side. A debit of 1200 against a credit of
                // 800 takes this branch, giving openingDebit 400 and leaving openingCredit unset.
                // Equal totals fall to the else branch and record openingCredit 0.
                if ((totalminorheadopenigDebit - totalminorheadopenigCredit) > 0)
                {
                    // Closing figures are netted on their own, independent of the opening branch.
                    // A debit of 300 against a credit of 900 gives closingDebit null and
                    // closingCredit 600. Equal totals give closingDebit null and closingCredit 0.
                    // Sums of decimal? never return null here, so .Value is always present.
                    trialbalancedatainfo.Add(new TrialBalanceData
                    {
                        majorheadid = Convert.ToInt32(majorids),
                        MajorHeadName = major,
                        MinorHead = minorheadTbdata,
                        totalminorheadopeningDebit = Math.Abs(totalminorheadopenigDebit.Value - totalminorheadopenigCredit.Value),
                        totalminorheadclosingDebit = totalminorheadclosingDebit > totalminorheadclosingCredit ? totalminorheadclosingDebit - totalminorheadclosingCredit : null,
                        totalminorheadclosingCredit = totalminorheadclosingDebit > totalminorheadclosingCredit ? null : totalminorheadclosingCredit - totalminorheadclosingDebit,
                    });
                }
                else
                {
                    // Reached when opening credit is at least opening debit. The difference is
                    // then non-negative, so Math.Abs leaves it unchanged, and
                    // totalminorheadopeningDebit is not set.
                    trialbalancedatainfo.Add(new TrialBalanceData
                    {
                        majorheadid = Convert.ToInt32(majorids),
                        MajorHeadName = major,
                        MinorHead = minorheadTbdata,
                        totalminorheadopeningCredit = Math.Abs(totalminorheadopenigCredit.Value - totalminorheadopenigDebit.Value),
                        totalminorheadclosingDebit = totalminorheadclosingDebit > totalminorheadclosingCredit ? totalminorheadclosingDebit - totalminorheadclosingCredit : null,
                        totalminorheadclosingCredit = totalminorheadclosingDebit > totalminorheadclosingCredit ? null : totalminorheadclosingCredit - totalminorheadclosingDebit,
                    });
                }

            }
            // Ok wraps the list in a 200 response with content negotiated from the request.
            var resultdata = trialbalancedatainfo.ToList();

            return Ok(resultdata);
        }
    }
}
