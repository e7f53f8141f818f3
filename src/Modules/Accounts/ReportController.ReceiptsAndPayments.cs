/*
 * Builds a receipts-and-payments report as a tree of major heads, then minor heads, then
 * sub-heads, using the shared db context. The financial-year record picked by the request sets
 * both an April-to-March date window and the Fy string used to filter receipt, payment and journal
 * rows. Each level gets opening-balance sums from SubHeadMasters. Each sub-head also gets
 * current-year debit and credit totals across receipts, payments, contra and journal entries, plus
 * an opening balance recomputed from the master balance and every entry dated before the year
 * starts. The method issues many separate queries per sub-head, so its cost grows with the number
 * of sub-heads.
 */
namespace BILLING.API.Modules.Accounts
{
    using Models;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web.Http;

    using Application.Dal.DataModel;
    using System.Globalization;

    public partial class ReportController : ApiController
    {



        /// <summary>
        /// Returns HTTP 200 with a list of TrialBalanceData, one per major group, each holding its
        /// minor heads and their sub-heads. Only tb.financialyr changes the figures. A missing
        /// financial-year record makes the Split below throw, as does a year string without a
        /// hyphen, which leaves datee[1] out of range.
        /// </summary>
        [HttpPost]

        public async Task<IHttpActionResult> GetRandP(TrailBalanceVM tb)
        {
            // Used only to turn a negative calculated balance into a positive credit figure.
            var minusOne = -1;
            //for year start date

            string financiallyear = db.FinancialYearMasters.Where(c => c.Id == tb.financialyr).Select(c => c.FinancialYear).FirstOrDefault();
            // The stored year string is expected to be two year numbers joined by a hyphen; the
            // first gives the start year and the second the end year.
            string[] datee = financiallyear.Split('-');
            string startYear = datee[0];
            string endYear = datee[1];

            // The window runs from 1 April of the start year to 31 March of the end year at
            // midnight. It bounds contra-entry totals and is the cutoff for the opening-balance
            // loops.
            DateTime startDate = new DateTime(int.Parse(startYear), 4, 1);

            //for year last date
            DateTime endDate = new DateTime(int.Parse(endYear), 3, DateTime.DaysInMonth(int.Parse(endYear), 3));
            // These are declared outside the loops and overwritten for each sub-head before it is
            // added to the list.
            decimal? PayTotalnew = 0;
            decimal? RecTotalnew = 0;
            var Branchid = Convert.ToInt32(tb.branchId);
            var fdate = tb.fromdate;
            var tdate = tb.todate;
            
            // This is the same value as financiallyear and is matched against the Fy/fy columns of
            // the receipt, payment and journal tables.
            var finyr = db.FinancialYearMasters.Where(c => c.Id == tb.financialyr).Select(c => c.FinancialYear).FirstOrDefault();
            List<TrialBalanceData> list = new List<TrialBalanceData>();
            List<MinorheadListDataTB> listtwo = new List<MinorheadListDataTB>();
            List<SubheadListDataTB> listthree = new List<SubheadListDataTB>();

            // All major groups are loaded and each one yields an entry in the result, even if it
            // has no minor groups.
            var majorgroupdata = db.MajorGroupMasters.ToList();
            try
            {
                for (int majorHeadIndex = 0; majorHeadIndex < majorgroupdata.Count(); majorHeadIndex++)
                {
                    var majorids = majorgroupdata[majorHeadIndex].MajorGroupCode;
                    var minorgroupdata = db.MinorGroupMasters.Where(c => c.ParentId == majorids).ToList();

                    // Major-level opening totals sum the Cr/Dr opening balances of every sub-head
                    // carrying this major code.
                    var CrmajorheadTotal = db.SubHeadMasters.Where(c => c.MajorHeadCode == majorids).Sum(c => c.CrOpeningBalance);
                    var DrmajorheadTotal = db.SubHeadMasters.Where(c => c.MajorHeadCode == majorids).Sum(c => c.DrOpeningBalance);

                    TrialBalanceData bd = new TrialBalanceData
                    {
                        MajoHead = majorgroupdata[majorHeadIndex].MajorGroup,
                        Code = majorgroupdata[majorHeadIndex].MajorGroupCode,
                        CrMajorTotal = CrmajorheadTotal,
                        DrMajorTotal = DrmajorheadTotal,

                    };

                    for (int minorHeadIndex = 0; minorHeadIndex < minorgroupdata.Count; minorHeadIndex++)
                    {
                        var minorid = minorgroupdata[minorHeadIndex].MinorGroupCode;
                        var major = minorgroupdata[minorHeadIndex].ParentId;
                        // Sub-heads are selected by both minor and parent major code. Their codes
                        // are gathered so the minor-level totals can use a Contains filter over
                        // all of them.
                        var subgroupdata = db.SubHeadMasters.Where(c => c.MinorHeadCode == minorid && c.MajorHeadCode == major).ToList();
                        List<string> subheadcodes = subgroupdata.Select(c => c.SubHeadCode).ToList();

                        // Unlike subgroupdata, these opening sums filter on the minor code alone.
                        var CrminorheadTotal = db.SubHeadMasters.Where(c => c.MinorHeadCode == minorid).Sum(c => c.CrOpeningBalance);
                        var DrminorheadTotal = db.SubHeadMasters.Where(c => c.MinorHeadCode == minorid).Sum(c => c.DrOpeningBalance);
                        // Minor-level movement totals cover the whole financial year for all of
                        // this minor head's sub-heads.
                        var recCrTotal = db.ReceiptCreditDetails.Where(c => subheadcodes.Contains(c.CreditToAccountId) && c.Fy == finyr).Sum(c => c.CreditAmount);
                        var recDrTotal = db.ReceiptDebitDetails.Where(c => subheadcodes.Contains(c.DebitByAccountId) && c.Fy == finyr).Sum(c => c.DebitAmount);
                        var payCrTotal = db.PaymentCreditDetails.Where(c => subheadcodes.Contains(c.CreditToAccountId) && c.Fy == finyr).Sum(c => c.CreditAmount);
                        var payDrTotal = db.PaymentDebitDetails.Where(c => subheadcodes.Contains(c.DebitByAccountId) && c.Fy == finyr).Sum(c => c.DebitAmount);
                        // A null total is reset to zero. Otherwise the lifted additions in
                        // recMinorTotal and payMinorTotal would yield null.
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

                        // recMinorTotal adds the debit sides of receipts and payments, and
                        // payMinorTotal adds their credit sides.
                        MinorheadListDataTB ml = new MinorheadListDataTB
                        {
                            MinorHead = minorgroupdata[minorHeadIndex].MinorGroup,
                            MinorHeadCode = minorgroupdata[minorHeadIndex].MinorGroupCode,
                            CrMinorTotal = CrminorheadTotal,
                            DrMinorTotal = DrminorheadTotal,
                            recMinorTotal =  recDrTotal + payDrTotal,
                            payMinorTotal = recCrTotal + payCrTotal
                        };
                        
                        for (int subheadIndex = 0; subheadIndex < subgroupdata.Count(); subheadIndex++)
                        {
                            var subheadcode = subgroupdata[subheadIndex].SubHeadCode;
                            // Contra entries point at a sub-head by its numeric ID as a string,
                            // while the other tables use SubHeadCode. Both keys are needed.
                            var subheadcodeId = Convert.ToString(subgroupdata[subheadIndex].ID);

                            // Sub-head receipt totals for the year, zeroed when null for the same
                            // reason as the minor-level totals.
                            var reccrTotal = db.ReceiptCreditDetails.Where(c => c.CreditToAccountId == subheadcode && c.Fy == finyr).Sum(c => c.CreditAmount);
                            var recdrTotal = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == subheadcode && c.Fy == finyr).Sum(c => c.DebitAmount);
                            if (reccrTotal == null)
                            {
                                reccrTotal = 0;
                            }
                            if (recdrTotal == null)
                            {
                                recdrTotal = 0;
                            }
                            // Contra totals are filtered by the date window rather than by the Fy
                            // string.
                            var recTotalcrcon = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == subheadcodeId && c.ContraEntryDate >= startDate && c.ContraEntryDate <= endDate).Sum(c => c.CreditAmount);
                            var recTotaldrcon = db.ContraEntryDebitDetails.Where(c => c.DebitByAccountId == subheadcodeId && c.ContraEntryDate >= startDate && c.ContraEntryDate <= endDate).Sum(c => c.DebitAmount);
                            if (recTotalcrcon == null)
                            {
                                recTotalcrcon = 0;
                            }
                            if (recTotaldrcon == null)
                            {
                                recTotaldrcon = 0;
                            }

                            var PaycrTotal = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == subheadcode && c.Fy == finyr).Sum(c => c.CreditAmount);
                            var PaydrTotal = db.PaymentDebitDetails.Where(c => c.DebitByAccountId == subheadcode && c.Fy == finyr).Sum(c => c.DebitAmount);
								if (PaycrTotal == null)
								{
									PaycrTotal = 0;
								}
								if (PaydrTotal == null)
								{
									PaydrTotal = 0;
								}

                            var PayTotalcrcon = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == subheadcodeId && c.ContraEntryDate >= startDate && c.ContraEntryDate <= endDate).Sum(c => c.CreditAmount);
                            var PayTotaldrcon = db.ContraEntryDebitDetails.Where(c => c.DebitByAccountId == subheadcodeId && c.ContraEntryDate >= startDate && c.ContraEntryDate <= endDate).Sum(c => c.DebitAmount);
                            // Journal rows use a lowercase fy column with the same year string.
                            var jecrTotal = db.JournalEntryCreditDetails.Where(c => c.CreditToAccountId == subheadcode && c.fy == finyr).Sum(c => c.CreditAmount);
                            var jedrTotal = db.JournalEntryDebitDetails.Where(c => c.DebitByAccountId == subheadcode && c.fy == finyr).Sum(c => c.DebitAmount);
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
                            // When the sub-head's ID string is "1", the pay figure is only its
                            // payment credits. Every other sub-head adds contra, receipt and
                            // journal credits.
                            if (subheadcodeId == "1")
                            {
                                PayTotalnew = PaycrTotal;
                            }
                            else
                            {
                                PayTotalnew = PaycrTotal + PayTotalcrcon + reccrTotal + jecrTotal;
                            }
                            // The receipt figure always combines all four debit sources: payment
                            // debits, receipt debits, contra debits and journal debits.
                            RecTotalnew = PaydrTotal + recdrTotal + recTotaldrcon + jedrTotal;
                            // Contra credits to account ID "1" within the window. The filter does
                            // not depend on the sub-head, so every sub-head row carries the same
                            // cashContraTotal.
                            var PayTotalcashcrcon = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == "1" && c.ContraEntryDate >= startDate && c.ContraEntryDate <= endDate).Sum(c => c.CreditAmount);
                            // All receipt debits for the sub-head are fetched regardless of year.
                            // The loop keeps only those dated before the window start.
                            List<ReceiptDebitDetail> bankbookreceiptt = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == subheadcode).ToList();

                            // FirstOrDefault takes the first master row if a code repeats. Its
                            // opening balances seed the recalculated balance.
                            var balances = db.SubHeadMasters.Where(c => c.SubHeadCode == subheadcode).FirstOrDefault();




                            decimal? obbanktotalrec = 0;
                            foreach (var item in bankbookreceiptt)
                            {


                                CashbookReceipt cbr = new CashbookReceipt();

                                // Receipt dates are stored as text and parsed with the en-IN
                                // culture, so day comes before month. A string that cannot be
                                // parsed throws FormatException.
                                DateTime Receiptdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                                if (Receiptdate < startDate)
                                {
                                    obbanktotalrec = obbanktotalrec + item.DebitAmount;
                                }
                            }


                            // Payment credits dated before the start are subtracted in the balance
                            // formula.
                            List<PaymentCreditDetail> bankbookpayment = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == subheadcode).ToList();
                            decimal? obbanktotalpay = 0;

                            foreach (var item in bankbookpayment)
                            {
                                CashbookPayment cbr = new CashbookPayment();

                                DateTime paymentdate = DateTime.Parse(item.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                                if (paymentdate < startDate)
                                {
                                    obbanktotalpay = obbanktotalpay + item.CreditAmount;
                                }
                            }

                            // Receipt credits dated before the start are also subtracted.
                            List<ReceiptCreditDetail> bankbookreccr = db.ReceiptCreditDetails.Where(c => c.CreditToAccountId == subheadcode).ToList();
                            decimal? bankbookreccrt = 0;

                            foreach (var item in bankbookreccr)
                            {
                                CashbookPayment cbr = new CashbookPayment();

                                DateTime recdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                                if (recdate < startDate)
                                {
                                    bankbookreccrt = bankbookreccrt + item.CreditAmount;


                                }
                            }

                            // Payment debits dated before the start are added.
                            List<PaymentDebitDetail> bankbookpaymentdeb = db.PaymentDebitDetails.Where(c => c.DebitByAccountId == subheadcode).ToList();
                            decimal? obbanktotalpaydeb = 0;

                            foreach (var item in bankbookpaymentdeb)
                            {
                                CashbookPayment cbr = new CashbookPayment();

                                DateTime paymentdate = DateTime.Parse(item.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                                if (paymentdate < startDate)
                                {
                                    obbanktotalpaydeb = obbanktotalpaydeb + item.DebitAmount;


                                }
                            }

                            // Looked up again by code to get the ID that contra rows reference.
                            var id = db.SubHeadMasters.Where(c => c.SubHeadCode == subheadcode).Select(c => c.ID).FirstOrDefault();
                            string subheadid = id.ToString();

                            List<ContraEntryCreditDetail> contrapayment = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == subheadid).ToList();
                            decimal? obbanktotalcon = 0;

                            foreach (var item in contrapayment)
                            {
                                CashbookPayment cbr = new CashbookPayment();
                                DateTime? contradate = item.ContraEntryDate;

                                // ContraEntryDate is nullable. A null date makes the lifted
                                // comparison false, so undated contra rows never count toward the
                                // opening balance.
                                if (contradate < startDate)
                                {
                                    obbanktotalcon = obbanktotalcon + item.CreditAmount;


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
                                    obbanktotalcondeb = obbanktotalcondeb + item.DebitAmount;


                                }
                            }

                            var subheaddata = db.SubHeadMasters.Where(c => c.SubHeadCode == subheadcode).Select(c => c).FirstOrDefault();

                            // The opening balance is the master Dr minus Cr, plus earlier debits
                            // from receipts, contra and payments, minus earlier receipt and
                            // payment credits. If either master opening balance is null, the
                            // lifted arithmetic yields null.
                            decimal? calculatedValue = 0;

                            // Only for this exact sub-head code are earlier contra credits left
                            // out of the formula. Every other sub-head subtracts them.
                            if (subheadcode == "1001-A-001")
                            {


                                calculatedValue = (balances.DrOpeningBalance - balances.CrOpeningBalance) + obbanktotalrec - obbanktotalpay + obbanktotalcondeb - bankbookreccrt + obbanktotalpaydeb;

                            }

                            else
                            {



                                calculatedValue = (balances.DrOpeningBalance - balances.CrOpeningBalance) + obbanktotalrec - obbanktotalpay - obbanktotalcon + obbanktotalcondeb - bankbookreccrt + obbanktotalpaydeb;

                            }
                            decimal? cr = 0;
                            decimal? dr = 0;
                            // A positive result becomes a debit and a negative one a credit. For
                            // example, Dr 500 − Cr 0 + 200 earlier receipt debits − 50 earlier
                            // payment credits gives 650, so dr is 650 and cr is 0. A result of
                            // −120 gives cr 120. A null result matches none of the branches, so
                            // both stay 0.
                            if (calculatedValue > 0)
                            {
                                dr = calculatedValue;
                                cr = 0;

                            }
                            else if (calculatedValue < 0)
                            {
                                dr = 0;
                                cr = calculatedValue * (minusOne);


                            }
                            else if (calculatedValue == 0)
                            {
                                // An exact zero balance shows as zero on both sides.
                                dr = 0;
                                cr = 0;

                            }




                            
                            

                            

                            // The stored CreditBalance and DebitBalance are copied as-is. The
                            // recalculated figures go into the opening-balance fields, next to
                            // this sub-head's pay and receipt totals.
                            ml.SubHeadList.Add(new SubheadListDataTB
                            {
                                SubHead = subgroupdata[subheadIndex].SubHead,
                                SubHeadCode = subgroupdata[subheadIndex].SubHeadCode,
                                CreditBalance = subgroupdata[subheadIndex].CreditBalance,
                                DebitBalance = subgroupdata[subheadIndex].DebitBalance,
                                CrOpeningBalance = cr,
                                DrOpeningBalance = dr,
                                PayTotal = (PayTotalnew),
                                RecTotal = (RecTotalnew),
                                cashContraTotal = (PayTotalcashcrcon),
                            });

                        }
                        // The minor head is attached even when it has no sub-heads, leaving its
                        // SubHeadList empty.
                        bd.MinorHeadList.Add(ml);
                    }
                    list.Add(bd);
                }
            }
            catch (Exception e)
            {
                // Any query or parse failure inside the loops propagates to the caller, so no
                // partial list is returned.
                throw e;
            }
            // The full nested list is serialized as the response body.
            return Ok(list);
        }
    }
}
