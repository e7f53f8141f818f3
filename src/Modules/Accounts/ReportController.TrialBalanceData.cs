/*
 * Builds a trial balance for six fixed major account groups by walking each major group, its minor
 * groups and their sub-heads, querying the controller's db context at every level. Major and minor
 * groups get summed opening balances from the sub-head masters. Minor groups and sub-heads also
 * get receipt, payment, journal and contra totals for the requested financial year or date range.
 * Each sub-head also gets a balance brought forward, built in memory from all its entries dated
 * before the start date, then placed in a debit or credit column by sign. The nested result is
 * returned as an HTTP 200 response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Application.Dal.DataModel;
using System.Web.Http.Description;
using System.Data.Entity;
using BILLING.API.Modules.Accounts.Models;
using System.Globalization;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : ApiController
    {
        /// <summary>
        /// Expects tb to carry fromdate, todate and financialyrstring. The items that come back are
        /// new TrialBalanceData objects, one per major group, each holding its minor groups and
        /// their sub-heads.
        /// </summary>
        public async Task<IHttpActionResult> getTrialBalanceData(TrialBalanceData tb)
        {
            var startDate = tb.fromdate;
            var endDate = tb.todate;
            // financialyrstring must contain a hyphen, or reading finyears[1] throws
            // IndexOutOfRangeException before any query runs.
            var finyears = (tb.financialyrstring).Split('-');
            string fyear1 = finyears[0], fyear2 = finyears[1];
            List<TrialBalanceData> rls = new List<TrialBalanceData>();
            List<MinorheadListDataTB> mnrhdlstitm = new List<MinorheadListDataTB>();
            List<SubheadListDataTB> subhdlstitm = new List<SubheadListDataTB>();
            decimal? sbRecTotal = 0, sbPayTotal = 0;
            int branchId = Convert.ToInt32(tb.branchId);
            // ffy is matched against the Fy/fy column of the receipt, payment and journal tables,
            // while fdt and tdt bound the contra tables, which are filtered by date rather than by
            // year.
            string ffy = tb.financialyrstring; DateTime? fdt = tb.fromdate, tdt = tb.todate;
            try
            {
                // Only these six major group codes appear in the report, in the order the query
                // returns them.
                var mjrdat = db.MajorGroupMasters.Where(c => (c.MajorGroupCode == "1001") || (c.MajorGroupCode == "1101") || (c.MajorGroupCode == "1201") || (c.MajorGroupCode == "1102") || (c.MajorGroupCode == "1202") || (c.MajorGroupCode == "1302")).ToList();
                for (int m = 0; m < mjrdat.Count(); m++)
                {
                    string majorids = mjrdat[m].MajorGroupCode;
                    var mnrdat = db.MinorGroupMasters.Where(c => c.ParentId == majorids).ToList();
                    // Major totals come straight from the opening balance columns of every
                    // sub-head under the major code; no transactions are added at this level.
                    decimal? CrMjrTot = db.SubHeadMasters.Where(c => c.MajorHeadCode == majorids).Sum(c => c.CrOpeningBalance);
                    decimal? DrMjrTot = db.SubHeadMasters.Where(c => c.MajorHeadCode == majorids).Sum(c => c.DrOpeningBalance);
                    TrialBalanceData mhtitm = new TrialBalanceData();
                    mhtitm.MajoHead = mjrdat[m].MajorGroup;
                    mhtitm.Code = mjrdat[m].MajorGroupCode;
                    mhtitm.CrMajorTotal = CrMjrTot;
                    mhtitm.DrMajorTotal = DrMjrTot;
                    for (int n = 0; n < mnrdat.Count; n++)
                    {
                        string minorid = mnrdat[n].MinorGroupCode, major = mnrdat[n].ParentId;
                        // Sub-heads for the minor group are matched on both minor and major code,
                        // and their codes feed the IN filters below.
                        var sbhddat = db.SubHeadMasters.Where(c => ((c.MinorHeadCode == minorid) && (c.MajorHeadCode == major))).ToList();
                        List<string> subheadcodes = sbhddat.Select(c => c.SubHeadCode).ToList();
                        // Unlike the sub-head list above, these opening totals match on minor code
                        // alone, so they include every sub-head carrying this minor code under any
                        // major group.
                        decimal? CrMnrTot = db.SubHeadMasters.Where(c => c.MinorHeadCode == minorid).Sum(c => c.CrOpeningBalance);
                        decimal? DrMnrTot = db.SubHeadMasters.Where(c => c.MinorHeadCode == minorid).Sum(c => c.DrOpeningBalance);
                        // subheadcodes.Contains becomes an SQL IN over the sub-head codes. The ??
                        // 0 turns the null sum of an empty match into zero.
                        decimal? MnrCrBals = db.ReceiptCreditDetails.Where(c => (subheadcodes.Contains(c.CreditToAccountId) && c.Fy == ffy)).Sum(c => c.CreditAmount) ?? 0;
                        decimal? MnrDbBals = db.ReceiptDebitDetails.Where(c => (subheadcodes.Contains(c.DebitByAccountId) && c.Fy == ffy)).Sum(c => c.DebitAmount) ?? 0;
                        decimal? cMnrCrBals = db.PaymentCreditDetails.Where(c => (subheadcodes.Contains(c.CreditToAccountId) && c.Fy == ffy)).Sum(c => c.CreditAmount) ?? 0;
                        decimal? cMnrDbBals = db.PaymentDebitDetails.Where(c => (subheadcodes.Contains(c.DebitByAccountId) && c.Fy == ffy)).Sum(c => c.DebitAmount) ?? 0;
                        if (!MnrCrBals.HasValue) MnrCrBals = 0;
                        if (!MnrDbBals.HasValue) MnrDbBals = 0;
                        if (!cMnrCrBals.HasValue) cMnrCrBals = 0;
                        if (!cMnrDbBals.HasValue) cMnrDbBals = 0;
                        MinorheadListDataTB mnrhdlst = new MinorheadListDataTB();
                        mnrhdlst.MinorHead = mnrdat[n].MinorGroup;
                        mnrhdlst.MinorHeadCode = mnrdat[n].MinorGroupCode;
                        mnrhdlst.CrMinorTotal = CrMnrTot;
                        mnrhdlst.DrMinorTotal = DrMnrTot;
                        // The receipt column for a minor group is debits from both receipts and
                        // payments, and the payment column is credits from both. For example, 300
                        // of receipt debits plus 40 of payment debits gives recMinorTotal 340.
                        mnrhdlst.recMinorTotal = MnrDbBals + cMnrDbBals;
                        mnrhdlst.payMinorTotal = MnrCrBals + cMnrCrBals;
                        for (int bo = 0; bo < sbhddat.Count(); bo++)
                        {
                            string subheadcode = sbhddat[bo].SubHeadCode;
                            // The contra tables refer to an account by the numeric ID of its
                            // sub-head, held here as a string, while receipt, payment and journal
                            // tables refer to it by SubHeadCode. That is why both forms are kept.
                            string subheadcodeId = Convert.ToString(sbhddat[bo].ID);
                            // Nulls are dropped before summing. A sub-head with no matching rows
                            // still yields a null sum, which the next two lines replace with zero.
                            decimal? CrSubTot = (from c in db.ReceiptCreditDetails where (c.CreditToAccountId == subheadcode) && (c.Fy == ffy) select c.CreditAmount).Where(t => t != null).Sum();
                            decimal? DrSubTot = (from c in db.ReceiptDebitDetails where (c.DebitByAccountId == subheadcode) && (c.Fy == ffy) select c.DebitAmount).Where(t => t != null).Sum();
                            if (!CrSubTot.HasValue) CrSubTot = 0;
                            if (!DrSubTot.HasValue) DrSubTot = 0;
                            decimal? CashCrBals = (db.ContraEntryCreditDetails.Where(c => (c.CreditToAccountId == subheadcodeId) && (c.ContraEntryDate >= tdt) && (c.ContraEntryDate <= fdt)).Sum(c => c.CreditAmount) ?? 0);
                            decimal? CashDbBals = (db.ContraEntryDebitDetails.Where(c => (c.DebitByAccountId == subheadcodeId) && (c.ContraEntryDate >= fdt) && (c.ContraEntryDate <= tdt)).Sum(c => c.DebitAmount)) ?? 0;
                            decimal? cCrSubTot = (from c in db.PaymentCreditDetails where (c.CreditToAccountId == subheadcode) && (c.Fy == ffy) select c.CreditAmount).Where(t => t != null).Sum();
                            decimal? cDrSubTot = (from c in db.PaymentDebitDetails where (c.DebitByAccountId == subheadcode) && (c.Fy == ffy) select c.DebitAmount).Where(t => t != null).Sum();
                            if (!cCrSubTot.HasValue) cCrSubTot = 0;
                            if (!cDrSubTot.HasValue) cDrSubTot = 0;
                            decimal? contraCrTot = db.ContraEntryCreditDetails.Where(c => (c.CreditToAccountId == subheadcodeId) && (c.ContraEntryDate >= fdt) && (c.ContraEntryDate <= endDate)).Sum(c => c.CreditAmount) ?? 0;
                            decimal? contraDrTot = db.ContraEntryDebitDetails.Where(c => (c.DebitByAccountId == subheadcodeId) && (c.ContraEntryDate >= tdt) && (c.ContraEntryDate <= endDate)).Sum(c => c.DebitAmount) ?? 0;
                            decimal? jrnCrTot = db.JournalEntryCreditDetails.Where(c => c.CreditToAccountId == subheadcode && (c.fy == ffy)).Sum(c => c.CreditAmount) ?? 0;
                            decimal? jrnTot = db.JournalEntryDebitDetails.Where(c => c.DebitByAccountId == subheadcode && (c.fy == ffy)).Sum(c => c.DebitAmount) ?? 0;
                            if (!jrnCrTot.HasValue) jrnCrTot = 0;
                            if (!jrnTot.HasValue) jrnTot = 0;
                            if (!contraCrTot.HasValue) contraCrTot = 0;
                            if (!contraDrTot.HasValue) contraDrTot = 0;
                            // The sub-head whose ID is "1" gets only its payment credits as
                            // PayTotal. Every other sub-head adds contra credits in the date
                            // range, receipt credits and journal credits. For example, payment
                            // credits 100, contra 20, receipt 30 and journal 5 give 155.
                            if (subheadcodeId == "1")
                            {
                                sbPayTotal = cCrSubTot;
                            }
                            else
                            {
                                sbPayTotal = cCrSubTot + contraCrTot + CrSubTot + jrnCrTot;
                            }
                            // RecTotal adds payment debits, receipt debits, contra debits between
                            // fdt and tdt, and journal debits, for every sub-head alike.
                            sbRecTotal = cDrSubTot + DrSubTot + CashDbBals + jrnTot;
                            // This sum does not depend on the current sub-head, so each sub-head
                            // row carries the same value. It has no ?? 0, so it stays null when
                            // nothing matches.
                            decimal? cashTotalCr = db.ContraEntryCreditDetails.Where(c => (c.CreditToAccountId == "1") && (c.ContraEntryDate >= startDate) && (c.ContraEntryDate <= endDate)).Sum(c => c.CreditAmount);
                            // Each opening-balance loop loads every row for the sub-head, with no
                            // year filter, and sums only those dated before startDate. ReceiptDate
                            // is a string parsed with the en-IN culture, day before month. A
                            // string that cannot be parsed throws FormatException, which ends the
                            // whole request.
                            ReceiptDebitDetail[] receiptDebits = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == subheadcode).ToList().ToArray();
                            SubHeadMaster shmrce = db.SubHeadMasters.Where(c => c.SubHeadCode == subheadcode).FirstOrDefault();
                            decimal? obReceiptDebit = 0;
                            for (int i = 0; i < receiptDebits.Length; i++)
                            {
                                CashbookReceipt cb = new CashbookReceipt();
                                DateTime trDate = DateTime.Parse(receiptDebits[i].ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                                if (trDate < startDate)
                                {
                                    obReceiptDebit = obReceiptDebit + receiptDebits[i].DebitAmount;
                                }
                            }
                            PaymentCreditDetail[] paymentCredits = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == subheadcode).ToList().ToArray();
                            decimal? obPaymentCredit = 0;
                            for (int i = 0; i < paymentCredits.Length; i++)
                            {
                                CashbookPayment cbp = new CashbookPayment();
                                DateTime trDatecp = DateTime.Parse(paymentCredits[i].PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                                if (trDatecp < startDate)
                                {
                                    obPaymentCredit = obPaymentCredit + paymentCredits[i].CreditAmount;
                                }
                            }
                            ReceiptCreditDetail[] receiptCredits = db.ReceiptCreditDetails.Where(c => c.CreditToAccountId == subheadcode).ToList().ToArray();
                            decimal? obReceiptCredit = 0;
                            for (int i = 0; i < receiptCredits.Length; i++)
                            {
                                CashbookPayment cb = new CashbookPayment();
                                DateTime trDate = DateTime.Parse(receiptCredits[i].ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                                if (trDate < startDate)
                                {
                                    obReceiptCredit = obReceiptCredit + receiptCredits[i].CreditAmount;
                                }
                            }
                            PaymentDebitDetail[] paymentDebits = db.PaymentDebitDetails.Where(c => c.DebitByAccountId == subheadcode).ToList().ToArray();
                            decimal? obPaymentDebit = 0;
                            for (int i = 0; i < paymentDebits.Length; i++)
                            {
                                CashbookPayment cbp = new CashbookPayment();
                                DateTime trDatecp = DateTime.Parse(paymentDebits[i].PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                                if (trDatecp < startDate)
                                {
                                    obPaymentDebit = obPaymentDebit + paymentDebits[i].DebitAmount;
                                }
                            }
                            // The contra tables are searched by the sub-head's ID, taken from the
                            // first master row with this code.
                            string subheadid = db.SubHeadMasters.Where(c => c.SubHeadCode == subheadcode).Select(c => c.ID).FirstOrDefault().ToString();
                            ContraEntryCreditDetail[] contraCredits = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == subheadid).ToList().ToArray();
                            decimal? obContraCredit = 0;
                            for (int i = 0; i < contraCredits.Length; i++)
                            {
                                CashbookPayment cb = new CashbookPayment();
                                DateTime? trDate = contraCredits[i].ContraEntryDate;
                                // ContraEntryDate is nullable. A row with no date compares as not
                                // less than startDate, so it is left out of the brought-forward
                                // sum.
                                if (trDate < startDate)
                                {
                                    obContraCredit = obContraCredit + contraCredits[i].CreditAmount;
                                }
                            }
                            ContraEntryDebitDetail[] contraDebits = db.ContraEntryDebitDetails.Where(c => c.DebitByAccountId == subheadid).ToList().ToArray();
                            decimal? obContraDebit = 0;
                            for (int i = 0; i < contraDebits.Length; i++)
                            {
                                CashbookPayment cb = new CashbookPayment();
                                DateTime? trDate = contraDebits[i].ContraEntryDate;
                                if (trDate < startDate)
                                {
                                    obContraDebit = obContraDebit + contraDebits[i].DebitAmount;
                                }
                            }
                            SubHeadMaster shm = db.SubHeadMasters.Where(c => c.SubHeadCode == subheadcode).Select(c => c).FirstOrDefault();
                            decimal? finDrBalance = 0;
                            // For sub-head 1001-A-001 the earlier contra credits are not
                            // subtracted. Take Dr opening 1000, Cr opening 0, receipt debits 200,
                            // payment credits 50, contra credits 30 and contra debits 10. That
                            // sub-head gets 1160, while any other sub-head with the same figures
                            // gets 1130.
                            if (subheadcode == "1001-A-001")
                            {
                                // A positive result means a net debit balance brought forward.
                                // Payment debits count as debits and receipt credits as credits,
                                // whichever voucher type they sit in.
                                finDrBalance = (shmrce.DrOpeningBalance - shmrce.CrOpeningBalance) + obReceiptDebit - obPaymentCredit + obContraDebit - obReceiptCredit + obPaymentDebit;
                            }
                            else
                            {
                                finDrBalance = (shmrce.DrOpeningBalance - shmrce.CrOpeningBalance) + obReceiptDebit - obPaymentCredit - obContraCredit + obContraDebit - obReceiptCredit + obPaymentDebit;
                            }
                            decimal? DrfinBal = 0, CrfinBal = 0;
                            // The signed balance is split into two non-negative columns; for
                            // example, -250 gives DrfinBal 0 and CrfinBal 250. If any operand
                            // above was null, finDrBalance is null and every comparison is false,
                            // so both columns stay 0.
                            if (finDrBalance > 0)
                            {
                                DrfinBal = finDrBalance;
                                CrfinBal = 0;
                            }
                            else if (finDrBalance < 0)
                            {
                                DrfinBal = 0;
                                CrfinBal = finDrBalance * -1;
                            }
                            else if (finDrBalance == 0)
                            {
                                DrfinBal = 0;
                                CrfinBal = 0;
                            }
                            {
                                // CreditBalance and DebitBalance are copied unchanged from the
                                // master row. The computed brought-forward balance goes into the
                                // opening balance fields, next to the period totals.
                                mnrhdlst.SubHeadList.Add(new SubheadListDataTB
                                {
                                    SubHead = sbhddat[bo].SubHead,
                                    SubHeadCode = sbhddat[bo].SubHeadCode,
                                    CreditBalance = sbhddat[bo].CreditBalance,
                                    DebitBalance = sbhddat[bo].DebitBalance,
                                    CrOpeningBalance = CrfinBal,
                                    DrOpeningBalance = DrfinBal,
                                    PayTotal = sbPayTotal,
                                    RecTotal = sbRecTotal,
                                    cashContraTotal = cashTotalCr

                                });
                            }
                        }
                        // A minor group is added to its major group after all its sub-heads, so
                        // one with no sub-heads still appears with an empty list.
                        mhtitm.MinorHeadList.Add(mnrhdlst);
                    }
                    rls.Add(mhtitm);
                }
            }
            catch (Exception ex)
            {
                // Any query, parse or conversion error stops the whole report, and no partial list
                // is returned.
                throw ex;
            }
            // The response holds one item per selected major group, each nesting its minor groups
            // and their sub-heads.
            return Ok(rls);
        }
    }
}
