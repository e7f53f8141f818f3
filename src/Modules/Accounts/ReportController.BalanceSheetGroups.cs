/*
 * Builds a nested balance-sheet report for one financial year: six fixed major groups, each broken
 * into its minor groups and then into their subheads. For every subhead it totals the selected
 * year's receipt, payment, contra and journal amounts. It also rebuilds the subhead's opening
 * position from its stored opening balance plus receipts, payments and contras dated before the
 * year starts. Minor-level totals are receipt and payment sums over the minor's subhead codes,
 * while major and minor opening totals are plain sums of stored opening balances. The action reads
 * the shared db context and returns the whole tree in one response.
 */
using Application.Dal.DataModel;
using BILLING.API.Modules.Accounts.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : ApiController
    {
        /// <summary>
        /// Returns 200 with a list of TrialBalanceData, one per matched major group, each holding
        /// its minor heads and their subheads; no ordering is applied, so the order is whatever the
        /// database returns.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> Getbs(TrailBalanceVM tb)
        {
            int minusOne = -1;
            // The year label is looked up by Id and must exist and contain a hyphen, because the
            // next lines split it and index its second part.
            string financiallyear = db.FinancialYearMasters.Where(c => c.Id == tb.financialyr).Select(c => c.FinancialYear).FirstOrDefault();
            var datee = financiallyear.Split('-');
            var startYear = datee.First();
            var endYear = datee[1];

            // The year runs from April 1 of the first part to the last day of March of the second,
            // e.g. "2023-2024" gives 2023-04-01 to 2024-03-31; both parts are parsed as full year
            // numbers.
            DateTime startDate = new DateTime(int.Parse(startYear), 04, 1);
            DateTime endDate = new DateTime(int.Parse(endYear), 03, (DateTime.DaysInMonth(int.Parse(endYear), 03)));

            // These are reassigned for every subhead before they are used, so no value carries
            // from one subhead to the next.
            decimal? PayTotalnew = 0;
            decimal? RecTotalnew = 0;


            int Branchid = Convert.ToInt32(tb.branchId);
            DateTime? fdate = tb.fromdate;
            DateTime? tdate = tb.todate;
            // finyr is the same label as financiallyear and is what the Fy/fy columns of receipt,
            // payment and journal rows are compared with; contra rows are filtered by the date
            // range instead.
            string finyr = db.FinancialYearMasters.Where(c => c.Id == tb.financialyr).Select(c => c.FinancialYear).FirstOrDefault();
            List<TrialBalanceData> list = new List<TrialBalanceData>();
            List<MinorheadListDataTB> listtwo = new List<MinorheadListDataTB>();
            List<SubheadListDataTB> listthree = new List<SubheadListDataTB>();
            // Only these six major group codes enter the report, and each one found gets an entry
            // even if it has no minor groups.
            var majorgroupdata = db.MajorGroupMasters.Where(c => c.MajorGroupCode == "1001" || c.MajorGroupCode == "1101" || c.MajorGroupCode == "1201" || c.MajorGroupCode == "1102" || c.MajorGroupCode == "1202" || c.MajorGroupCode == "1302").ToList();
            try
            {
                for (int majorHeadIndex = 0; majorHeadIndex < majorgroupdata.Count(); majorHeadIndex++)
                {
                    string majorCode = majorgroupdata[majorHeadIndex].MajorGroupCode;
                    var minorgroupdata = db.MinorGroupMasters.Where(c => c.ParentId == majorCode).ToList();
                    // Major totals sum the stored opening balances of every subhead under the
                    // major code; with no matching subhead the sum is null and is passed through
                    // as null.
                    decimal? CrmajorheadTotal = db.SubHeadMasters.Where(c => c.MajorHeadCode == majorCode).Sum(c => c.CrOpeningBalance);
                    decimal? DrmajorheadTotal = db.SubHeadMasters.Where(c => c.MajorHeadCode == majorCode).Sum(c => c.DrOpeningBalance);
                    TrialBalanceData bd = new TrialBalanceData()
                    {
                        MajoHead = majorgroupdata[majorHeadIndex].MajorGroup,
                        Code = majorgroupdata[majorHeadIndex].MajorGroupCode,
                        CrMajorTotal = CrmajorheadTotal,
                        DrMajorTotal = DrmajorheadTotal
                    };
                    for (int minorHeadIndex = 0; minorHeadIndex < minorgroupdata.Count; minorHeadIndex++)
                    {
                        string minorid = minorgroupdata[minorHeadIndex].MinorGroupCode;
                        string major = minorgroupdata[minorHeadIndex].ParentId;
                        // Subheads must match both the minor and the major code, so a minor code
                        // reused under another major does not pull in that major's subheads here.
                        var subgroupdata = db.SubHeadMasters.Where(c => c.MinorHeadCode == minorid && c.MajorHeadCode == major).ToList();
                        List<string> subheadcodes = subgroupdata.Select(c => c.SubHeadCode).ToList();
                        // Unlike the subhead list above, these opening totals filter on the minor
                        // code alone, so they include subheads with the same minor code under any
                        // major.
                        decimal? CrminorheadTotal = db.SubHeadMasters.Where(c => c.MinorHeadCode == minorid).Sum(c => c.CrOpeningBalance);
                        decimal? DrminorheadTotal = db.SubHeadMasters.Where(c => c.MinorHeadCode == minorid).Sum(c => c.DrOpeningBalance);
                        // The code list becomes an IN filter; an empty list matches nothing and
                        // yields null, which the checks below turn into 0.
                        decimal? recCrTotal = db.ReceiptCreditDetails.Where(c => subheadcodes.Contains(c.CreditToAccountId) && c.Fy == finyr).Sum(a => a.CreditAmount);
                        decimal? recDrTotal = db.ReceiptDebitDetails.Where(c => subheadcodes.Contains(c.DebitByAccountId) && c.Fy == finyr).Sum(a => a.DebitAmount);
                        decimal? payCrTotal = db.PaymentCreditDetails.Where(c => subheadcodes.Contains(c.CreditToAccountId) && c.Fy == finyr).Sum(a => a.CreditAmount);
                        decimal? payDrTotal = db.PaymentDebitDetails.Where(c => subheadcodes.Contains(c.DebitByAccountId) && c.Fy == finyr).Sum(a => a.DebitAmount);


                        // Zeroing the nulls matters because null plus a number is null in decimal?
                        // arithmetic, which would blank the minor totals built next.
                        if (recCrTotal == null)
                        {
                            recCrTotal = 0;
                        }
                        if (recDrTotal == null)
                        {
                            recDrTotal = 0;
                        }
                        if (payCrTotal == null)
                        {
                            payCrTotal = 0;
                        }
                        if (payDrTotal == null)
                        {
                            payDrTotal = 0;
                        }
                        // recMinorTotal collects the debit side of receipts and payments and
                        // payMinorTotal the credit side, e.g. receipt debits 500 and payment
                        // debits 200 give recMinorTotal 700.
                        MinorheadListDataTB ml = new MinorheadListDataTB()
                        {
                            MinorHead = minorgroupdata[minorHeadIndex].MinorGroup,
                            MinorHeadCode = minorgroupdata[minorHeadIndex].MinorGroupCode,
                            CrMinorTotal = CrminorheadTotal,
                            DrMinorTotal = DrminorheadTotal,
                            recMinorTotal = recDrTotal + payDrTotal,
                            payMinorTotal = recCrTotal + payCrTotal
                        };
                        for (int subheadIndex = 0; subheadIndex < subgroupdata.Count(); subheadIndex++)
                        {
                            string subheadcode = subgroupdata[subheadIndex].SubHeadCode;
                            // The numeric ID, as text, is the key contra entries use for accounts,
                            // while receipts, payments and journals match on the SubHeadCode
                            // string.
                            string subheadcodeId = Convert.ToString(subgroupdata[subheadIndex].ID);
                            // Current-year totals for this one subhead, filtered by the year
                            // label.
                            decimal? reccrTotal = db.ReceiptCreditDetails.Where(c => c.CreditToAccountId == subheadcode && c.Fy == finyr).Sum(a => a.CreditAmount);
                            decimal? recdrTotal = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == subheadcode && c.Fy == finyr).Sum(a => a.DebitAmount);
                            if (reccrTotal == null)
                            {
                                reccrTotal = 0;
                            }
                            if (recdrTotal == null)
                            {
                                recdrTotal = 0;
                            }

                            // Contra amounts are limited to the April-to-March dates rather than
                            // matched on the year label.
                            decimal? recTotalcrcon = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == subheadcodeId && c.ContraEntryDate >= startDate && c.ContraEntryDate <= endDate).Sum(a => a.CreditAmount);
                            decimal? recTotaldrcon = db.ContraEntryDebitDetails.Where(c => c.DebitByAccountId == subheadcodeId && c.ContraEntryDate >= startDate && c.ContraEntryDate <= endDate).Sum(a => a.DebitAmount);
                            if (recTotalcrcon == null)
                            {
                                recTotalcrcon = 0;
                            }
                            if (recTotaldrcon == null)
                            {
                                recTotaldrcon = 0;
                            }

                            decimal? PaycrTotal = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == subheadcode && c.Fy == finyr).Sum(a => a.CreditAmount);
                            decimal? PaydrTotal = db.PaymentDebitDetails.Where(c => c.DebitByAccountId == subheadcode && c.Fy == finyr).Sum(a => a.DebitAmount);
                            if (PaycrTotal == null)
                            {
                                PaycrTotal = 0;
                            }
                            if (PaydrTotal == null)
                            {
                                PaydrTotal = 0;
                            }
                            decimal? PayTotalcrcon = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == subheadcodeId && c.ContraEntryDate >= startDate && c.ContraEntryDate <= endDate).Sum(a => a.CreditAmount);
                            decimal? PayTotaldrcon = db.ContraEntryDebitDetails.Where(c => c.DebitByAccountId == subheadcodeId && c.ContraEntryDate >= startDate && c.ContraEntryDate <= endDate).Sum(a => a.DebitAmount);
                            decimal? jecrTotal = db.JournalEntryCreditDetails.Where(c => c.CreditToAccountId == subheadcode && c.fy == finyr).Sum(a => a.CreditAmount);
                            decimal? jedrTotal = db.JournalEntryDebitDetails.Where(c => c.DebitByAccountId == subheadcode && c.fy == finyr).Sum(a => a.DebitAmount);
                            if (jecrTotal == null)
                            {
                                jecrTotal = 0;
                            }
                            if (jedrTotal == null)
                            {
                                jedrTotal = 0;
                            }
                            if (PayTotalcrcon == null)
                            {
                                PayTotalcrcon = 0;
                            }
                            if (PayTotaldrcon == null)
                            {
                                PayTotaldrcon = 0;
                            }


                            // Account ID 1 takes only its payment credits; any other subhead adds
                            // contra, receipt and journal credits, e.g. payment 100, contra 50,
                            // receipt 30 and journal 20 give 200.
                            if (subheadcodeId=="1") {
                                PayTotalnew = PaycrTotal;
                            }
                            else
                            {
                                PayTotalnew = (PaycrTotal + PayTotalcrcon) + reccrTotal + jecrTotal;
                            }
                           



                            // The debit side sums payment, receipt, contra and journal debits for
                            // every subhead, with no special case.
                            RecTotalnew = (PaydrTotal + recdrTotal) + (recTotaldrcon) + jedrTotal;
                            // Contra credits to account ID 1 within the year; the query does not
                            // depend on the current subhead, so every subhead row carries the same
                            // value.
                            decimal? PayTotalcashcrcon = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == "1" && c.ContraEntryDate >= startDate && c.ContraEntryDate <= endDate).Sum(a => a.CreditAmount);


                            ////opening balance cashbook
                            List<ReceiptDebitDetail> bankbookreceiptt = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == subheadcode).ToList();
                            // Stored opening balances, which the pre-year movements below are
                            // added to.
                            SubHeadMaster balances = db.SubHeadMasters.Where(c => c.SubHeadCode == subheadcode).FirstOrDefault();



                            decimal? obbanktotalrec = 0;
                            // Rows are loaded for all dates and filtered in memory because the
                            // dates are strings, parsed with the en-IN culture (day before month);
                            // only entries before startDate count toward the opening position.
                            foreach (var item in bankbookreceiptt)
                            {
                                CashbookReceipt cbr = new CashbookReceipt();
                                DateTime Receiptdate = DateTime.Parse(item.ReceiptDate, new System.Globalization.CultureInfo("en-IN", true));
                                if (Receiptdate < startDate)
                                {
                                    obbanktotalrec += item.DebitAmount;
                                }
                            }


                            // Payment credits dated before the year reduce the opening position.
                            List<PaymentCreditDetail> bankbookpayment = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == subheadcode).ToList();
                            decimal? obbanktotalpay = 0;
                            foreach (var item in bankbookpayment)
                            {
                                CashbookPayment cbr = new CashbookPayment();
                                DateTime paymentdate = DateTime.Parse(item.PaymentDate, new System.Globalization.CultureInfo("en-IN", true));
                                if (paymentdate < startDate)
                                {

                                    obbanktotalpay += item.CreditAmount;
                                }
                            }


                            // Receipt credits dated before the year also reduce the opening
                            // position.
                            List<ReceiptCreditDetail> bankbookreccr = db.ReceiptCreditDetails.Where(c => c.CreditToAccountId == subheadcode).ToList();
                            decimal? bankbookreccrt = 0;
                            foreach (var item in bankbookreccr)
                            {
                                CashbookPayment cbr = new CashbookPayment();
                                DateTime recdate = DateTime.Parse(item.ReceiptDate, new System.Globalization.CultureInfo("en-IN", true));
                                if (recdate < startDate)
                                {
                                    bankbookreccrt += item.CreditAmount;
                                }
                            }

                            // Payment debits dated before the year increase the opening position.
                            List<PaymentDebitDetail> bankbookpaymentdeb = db.PaymentDebitDetails.Where(c => c.DebitByAccountId == subheadcode).ToList();
                            decimal? obbanktotalpaydeb = 0;
                            foreach (var item in bankbookpaymentdeb)
                            {
                                CashbookPayment cbr = new CashbookPayment();
                                DateTime paymentdate = DateTime.Parse(item.PaymentDate, new System.Globalization.CultureInfo("en-IN", true));
                                if (paymentdate < startDate)
                                {

                                    obbanktotalpaydeb += item.DebitAmount;
                                }
                            }
                            // Contra rows key accounts by ID, so the ID is fetched by code for
                            // these two lookups.
                            string subheadid = Convert.ToString(db.SubHeadMasters.Where(c => c.SubHeadCode == subheadcode).Select(c => c.ID).FirstOrDefault());
                            List<ContraEntryCreditDetail> contrapayment = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == subheadid).ToList();

                            decimal? obbanktotalcon = 0;
                            foreach (var item in contrapayment)
                            {
                                CashbookPayment cbr = new CashbookPayment();
                                DateTime? contradate = item.ContraEntryDate;
                                // A null contra date compares as false and is left out of the
                                // total.
                                if (contradate < startDate)
                                {
                                    obbanktotalcon += item.CreditAmount;
                                }
                            }

                            List<ContraEntryDebitDetail> contrapaymentdeb = db.ContraEntryDebitDetails.Where(c => c.DebitByAccountId == subheadid).ToList();
                            decimal? obbanktotalcondeb = 0;
                            foreach (var item in contrapaymentdeb)
                            {
                                CashbookPayment cbr = new CashbookPayment();
                                DateTime? contradate = item.ContraEntryDate;
                                if (contradate < startDate)
                                {
                                    obbanktotalcondeb += item.DebitAmount;
                                }
                            }


                            decimal? calculatedValue = 0;
                            var subheaddata = db.SubHeadMasters.Where(c => c.SubHeadCode == subheadcode).Select(c => c).FirstOrDefault();
                            // Opening position is stored Dr minus Cr, plus receipt, contra and
                            // payment debits before the year, minus payment and receipt credits
                            // before it; contra credits are subtracted for every subhead except
                            // 1001-A-001. Example: Dr 1000, Cr 0, receipt debits 500, payment
                            // credits 200, contra credits 100 give 1200, or 1300 for 1001-A-001.
                            if(subheadcode== "1001-A-001")
                            {
                                calculatedValue = (balances.DrOpeningBalance - balances.CrOpeningBalance) + obbanktotalrec - obbanktotalpay + obbanktotalcondeb  - bankbookreccrt + obbanktotalpaydeb;
                            }
                            else
                            {
                                calculatedValue = (balances.DrOpeningBalance - balances.CrOpeningBalance) + obbanktotalrec - obbanktotalpay - obbanktotalcon + obbanktotalcondeb - bankbookreccrt + obbanktotalpaydeb;
                            }

                            decimal? cr = 0;
                            decimal? dr = 0;



                            // A positive position is shown as a debit and a negative one as a
                            // credit with its sign flipped, e.g. -300 becomes cr 300; if an
                            // opening balance was null, the result is null, all three comparisons
                            // are false, and both sides stay 0.
                            if (calculatedValue > 0)
                            {
                                dr = calculatedValue;
                                cr = 0;
                            }
                            else if (calculatedValue < 0)
                            {
                                dr = 0;
                                cr = calculatedValue * minusOne;
                            }
                            else if (calculatedValue == 0)
                            {
                                dr = 0;
                                cr = 0;
                            }
                            {
                                // CreditBalance and DebitBalance are copied from the master row,
                                // while the Cr/DrOpeningBalance fields carry the computed pre-year
                                // position rather than the stored values.
                                SubheadListDataTB svb = new SubheadListDataTB()
                                {
                                    SubHead = subgroupdata[subheadIndex].SubHead,
                                    SubHeadCode = subgroupdata[subheadIndex].SubHeadCode,
                                    CreditBalance = subgroupdata[subheadIndex].CreditBalance,
                                    DebitBalance = subgroupdata[subheadIndex].DebitBalance,
                                    CrOpeningBalance = cr,
                                    DrOpeningBalance = dr,
                                    PayTotal = PayTotalnew,
                                    RecTotal = RecTotalnew,
                                    cashContraTotal = PayTotalcashcrcon
                                };

                                ml.SubHeadList.Add(svb);
                            }
                        }//subhead
                        // Each minor is added only after all its subheads are filled in, and each
                        // major only after all its minors.
                        bd.MinorHeadList.Add(ml);
                    }//minorhead
                    list.Add(bd);
                }//major
            }
            catch(Exception e)
            {
                // Any failure is rethrown, so the request fails instead of returning a partial
                // list.
                throw e;
            }
            // The response is the full nested tree of majors, minors and subheads.
            return Ok(list);
        }

    }
}
