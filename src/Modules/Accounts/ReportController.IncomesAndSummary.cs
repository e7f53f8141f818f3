/*
 * Builds report data for an accounts API controller: income and expenditure endpoints turn a
 * branch and a date range into per-head credit and debit totals, and one endpoint lists contra
 * entries. The totals endpoints share one shape: load major groups, load the flagged child heads
 * of each, then run two Sum queries per head against tbl_AllReceiptsAndPayments, one for Credit
 * rows and one for Debit rows, filtered by branch, voucher type and an inclusive date range. They
 * differ in which major groups they take, which child table they read, whether accounts match by a
 * nine-character prefix or exactly, and whether Receipt or Payment vouchers count. All queries go
 * through the controller's db context, and each loop runs inside Task.Run, which the action awaits
 * before returning its list. The nested classes are request and view-model shapes for trial
 * balance, balance sheet and voucher listings.
 */
using Application.Dal.DataModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using BILLING.API.Modules.Accounts.Models;


namespace BILLING.API.Modules.Accounts
{
        public partial class ReportController : ApiController
    {

        #region PandL report
        /// <summary>
        /// Returns one entry per income major group, holding the credit and debit totals of Receipt
        /// vouchers for each of its flagged minor groups.
        /// </summary>
        [HttpPost]

        public async Task<IHttpActionResult> PostIncomesforProfitandLoss(pandl pl)
        {
            // When fromdate and todate are strings, Convert.ToDateTime parses them with the
            // server's current culture, so their day and month order must match it; malformed text
            // throws FormatException.
            DateTime fdate = Convert.ToDateTime(pl.fromdate);
            DateTime tdate = Convert.ToDateTime(pl.todate);

            string year = db.FinancialYearMasters.Where(c => c.Id == pl.financialyr).Select(c => c.FinancialYear).FirstOrDefault();
            List<ProfitandLossData> Incomelist = new List<ProfitandLossData>();
            // Keeps major groups whose code starts with 2 and ends with 1, e.g. 21 or 201 but not
            // 22 or 12; the query is deferred and runs when the loop below enumerates it.
            var majorgroupdata = db.MajorGroupMasters.Where(c => c.MajorGroupCode.StartsWith("2") && c.MajorGroupCode.EndsWith("1")).Select(c => c);
           // Task.Run moves the blocking query loop to a thread-pool thread, and the await means
           // Incomelist is complete before Ok returns it.
           await Task.Run(() =>
            {
                foreach (var item in majorgroupdata)
                {
                    ProfitandLossData i = new ProfitandLossData();
                    i.Code = item.MajorGroupCode;
                    i.MajoHead = item.MajorGroup;
                    List<MinorheadPLList> l = new List<MinorheadPLList>();
                    // Only minor groups whose ParentId is this major code and whose Flag is true
                    // are reported; a major group with none still appears, with an empty list.
                    var q = db.MinorGroupMasters.Where(c => c.ParentId == item.MajorGroupCode && c.Flag == true).Select(c => c);


                    foreach (var mitem in q)
                    {
                        MinorheadPLList bs = new MinorheadPLList();
                        var naame = GetAccountName(mitem.MinorGroupCode);

                        // An account counts toward a minor group when the first nine characters of
                        // its AccountId equal MinorGroupCode, so every account id under that
                        // prefix is summed together; both date bounds are inclusive.
                        var querycredit = db.tbl_AllReceiptsAndPayments.Where(c => c.AccountId.Substring(0, 9) == mitem.MinorGroupCode && c.DebitORCredit == "Credit" && c.BranchId == pl.branchId
                                                                                   && c.VoucherType == "Receipt" && c.TransDate >= fdate && c.TransDate <= tdate).Select(c => c.Amount).Sum();
                        // Same filters with Debit rows, so each minor group costs two database
                        // queries.
                        var querydebit = db.tbl_AllReceiptsAndPayments.Where(c => c.AccountId.Substring(0, 9) == mitem.MinorGroupCode && c.DebitORCredit == "Debit" && c.BranchId == pl.branchId
                                                              && c.VoucherType == "Receipt" && c.TransDate >= fdate && c.TransDate <= tdate).Select(c => c.Amount).Sum();
                        // Credit and debit totals are kept separate; this method does not net
                        // them.
                        MinorheadPLList hm = new MinorheadPLList { CreditBalance = querycredit, DebitBalance = querydebit, MinorHead = mitem.MinorGroup, MinorHeadCode = mitem.MinorGroupCode };
                        l.Add(hm);
                    }
                    i.MinorHeadList = l;
                    Incomelist.Add(i);

                }
            });
            return Ok(Incomelist);
            
        }

        /// <summary>
        /// Returns the MinorGroup name for a code, or null when no MinorGroupMasters row matches;
        /// if several match, FirstOrDefault without ordering picks any one.
        /// </summary>
        string GetAccountName(string minorGroupCode)
        {
            var minorGroupName = db.MinorGroupMasters.Where(c => c.MinorGroupCode == minorGroupCode).Select(c => c.MinorGroup).FirstOrDefault();
            return minorGroupName;
        }

        /// <summary>
        /// Unlike the income P&amp;L endpoint, this takes every major group, reads child heads from
        /// SubHeadMasters, matches AccountId exactly and sums Payment vouchers.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> PostExpenditureforSummary(pandl pl)
        {
            DateTime fdate = Convert.ToDateTime(pl.fromdate);
            DateTime tdate = Convert.ToDateTime(pl.todate);

            string year = db.FinancialYearMasters.Where(c => c.Id == pl.financialyr).Select(c => c.FinancialYear).FirstOrDefault();
            List<ProfitandLossData> Incomelist = new List<ProfitandLossData>();
            var majorgroupdata = db.MajorGroupMasters.Select(c => c);
            await Task.Run(() =>
            {
                foreach (var item in majorgroupdata)
                {
                    ProfitandLossData i = new ProfitandLossData();
                    i.Code = item.MajorGroupCode;
                    i.MajoHead = item.MajorGroup;
                    List<MinorheadPLList> l = new List<MinorheadPLList>();
                    // Sub heads are tied to their major group through MajorHeadCode and filtered
                    // on Flag.
                    var q = db.SubHeadMasters.Where(c =>   c.MajorHeadCode == item.MajorGroupCode  && c.Flag == true).Select(c => c);

                    foreach (var mitem in q)
                    {
                        MinorheadPLList bs = new MinorheadPLList();
                        // Exact equality means only rows posted directly to the sub head code
                        // count, not accounts sharing a prefix with it.
                        var querycredit = db.tbl_AllReceiptsAndPayments.Where(c => c.AccountId == mitem.SubHeadCode && c.DebitORCredit == "Credit" && c.BranchId == pl.branchId &&
                                                                                   c.VoucherType == "Payment" && (c.TransDate >= fdate && c.TransDate <= tdate)).Select(c => c.Amount).Sum();
                        var querydebit = db.tbl_AllReceiptsAndPayments.Where(c => c.AccountId == mitem.SubHeadCode && c.DebitORCredit == "Debit" && c.BranchId == pl.branchId &&
                                                               c.VoucherType == "Payment" && (c.TransDate >= fdate && c.TransDate <= tdate)).Select(c => c.Amount).Sum();
                        // Sub head fields are mapped into the minor-head shape, so both summaries
                        // return the same ProfitandLossData structure.
                        MinorheadPLList hm = new MinorheadPLList { CreditBalance = querycredit, DebitBalance = querydebit, MinorHead = mitem.SubHead, MinorHeadCode = mitem.SubHeadCode };
                        l.Add(hm);
                    }
                    i.MinorHeadList = l;
                    Incomelist.Add(i);
                }
            });
            return Ok(Incomelist);
           
        }
        #endregion
        #region Trail balance report

        public partial class TrailBalanceVM
        {
            /// <summary>
            /// fromdate is nullable, so a trial balance request may omit its start date.
            /// </summary>
            public int branchId { get; set; }
            public int financialyr { get; set; }
            public string financialyrstring { get; set; }
            public DateTime? fromdate { get; set; }
           
        }

        /// <summary>
        /// Carries receipt, payment and contra fields in one shape, with receipt and payment
        /// variants of the same value side by side under Rec and Pay prefixes.
        /// </summary>
        public class commonvm
        {
            public int ID { get; set; }
            public int? ReceiptNumber { get; set; }
            public string RecCreditToAccountId { get; set; }
            public string PayCreditToAccountId { get; set; }
            public string RecCreditToAccountName { get; set; }
            public string PayCreditToAccountName { get; set; }
            public decimal? RecCreditAmount { get; set; }
            public decimal? PayCreditAmount { get; set; }
            public decimal? CreditAccountCurrentBalance { get; set; }
            public string ReceiptDate { get; set; }
            public DateTime? sortdate { get; set; }
            public string ChequeNumber { get; set; }
            public string DDNumber { get; set; }
            public string RemittanceDate { get; set; }
            public string RealisationDate { get; set; }
            public string VoucherType { get; set; }
            public string Narration { get; set; }
            public string address { get; set; }
            public string areapin { get; set; }
            public string mobnum { get; set; }
            public string pannum { get; set; }
            public string adharnum { get; set; }
            public string name { get; set; }
            public string email { get; set; }
            public string deductionamount { get; set; }
            public string RecDebitByAccountName { get; set; }
            public string PayDebitByAccountName { get; set; }
            public string Reciept { get; set; }
            public string RecieptName { get; set; }
            public int? PaymentNumber { get; set; }
            public string RecDebitByAccountId { get; set; }
            public string PayDebitByAccountId { get; set; }
            public decimal? DebitAmount { get; set; }
            public decimal? RecDebitAmount { get; set; }
            public decimal? PayDebitAmount { get; set; }
            public decimal? DebitAccountCurrentBalance { get; set; }
            public string PaymentDate { get; set; }
            public string Voucher { get; set; }
            public string VoucherName { get; set; }
            /// <summary>
            /// Balances typed IQueryable&lt;decimal?&gt; hold a query, not a value; it executes
            /// only when enumerated, against the context it was built from.
            /// </summary>
            public IQueryable<decimal?> CreditBalance { get; internal set; }
            public IQueryable<decimal?> DebitBalance { get; internal set; }
            public IQueryable<decimal?> openingBalance { get; internal set; }
            public IQueryable<decimal?> cashopeningBalance { get; internal set; }
            public IQueryable<decimal?> cashCreditBalance { get; internal set; }
            public IQueryable<decimal?> cashDebitBalance { get; internal set; }
            public IQueryable<decimal?> bankopeningBalance { get; internal set; }
            public IQueryable<decimal?> bankCreditBalance { get; internal set; }
            public IQueryable<decimal?> bankDebitBalance { get; internal set; }
           
            public string modeofpayment { get; set; }
            public string minorGroupCode { get; internal set; }
            public int? ContraEntryNumber { get; set; }
            public string CreditToAccountId { get; set; }
            public decimal? CreditAmount { get; set; }
            public string ContraEntryDate { get; set; }
            public int IndexId { get; set; }
            public string towardsCon { get; set; }

            public string DebitByAccountId { get; set; }
            public IQueryable<decimal?> fedbankopeningBalance { get; set; }
            public IQueryable<decimal?> icicibankopeningBalance { get; set; }
            public IQueryable<decimal?> indusbankopeningBalance { get; set; }

            public IQueryable<decimal?> fedbankCreditBalance { get; set; }
            public IQueryable<decimal?> icicibankCreditBalance { get; set; }
            public IQueryable<decimal?> indusbankCreditBalance { get; set; }

            public IQueryable<decimal?> fedbankDebitBalance { get; set; }
            public IQueryable<decimal?> icicibankDebitBalance { get; set; }
            public IQueryable<decimal?> indusbankDebitBalance { get; set; }
            /// <summary>
            /// These opening balances are plain nullable decimals, already evaluated, unlike the
            /// queryable balances above.
            /// </summary>
            public decimal? dropeningBalance { get; internal set; }
            public decimal? cropeningBalance { get; internal set; }
        }
        #endregion

        #region Balance sheet ReportController
        /// <summary>
        /// Dates here are strings, so parsing and culture are left to the code that reads them.
        /// </summary>
        public class BalanceSheet
        {
            public int branchId { get; set; }
            public int financialyr { get; set; }
            public string fromdate { get; set; }
            public string todate { get; set; }
        }

        #endregion

        /// <summary>
        /// Both dates arrive in one route segment as from,to; fewer than two comma-separated parts
        /// throws IndexOutOfRangeException, and each part is parsed with the en-IN culture, so the
        /// day comes before the month.
        /// </summary>
        [HttpGet]
        [Route("api/Report/GetContraEntryDetails/{datee}")]
        public async Task<IHttpActionResult> GetContraEntryDetails(string datee)
        {
            string[] dates = datee.Split(',');

            string fd = dates[0];
            string td = dates[1];
            
            DateTime fdate =DateTime.Parse(dates[0], System.Globalization.CultureInfo.CreateSpecificCulture("en-IN"));
            
            DateTime tdate = DateTime.Parse(dates[1], System.Globalization.CultureInfo.CreateSpecificCulture("en-IN"));
          
            List<Contraentrylist> list = new List<Contraentrylist>();
            // Contra numbers come from all credit details regardless of date; a number with no
            // rows in range yields no output but still costs four queries.
            List<int?> distinctContraNum = db.ContraEntryCreditDetails.Select(c => c.ContraEntryNumber).Distinct().ToList();
            await Task.Run(() =>
            {
                foreach (var citem in distinctContraNum)
                {

                    var querycontra = db.ContraEntryCreditDetails.Where(c => c.ContraEntryDate >=fdate && c.ContraEntryDate <=tdate && c.ContraEntryNumber == citem);
                    // File name and blob link are looked up by the number's text form; a null
                    // number becomes an empty string, and with no folder row both stay null.
                    var contraName = db.contrafolderdetails.Where(c => c.Contranumber == citem.ToString()).Select(c => c.FileName).FirstOrDefault();
                    var contra = db.contrafolderdetails.Where(c => c.Contranumber == citem.ToString()).Select(c => c.FileBlobLink).FirstOrDefault();



                    foreach (var mitem in querycontra)
                    {
                        // Credit lines carry the entry number, date and attachment, with the debit
                        // side blanked.
                        Contraentrylist bs = new Contraentrylist();
                        bs.ContraEntryNumber = mitem.ContraEntryNumber.ToString();
                        bs.Creditaccount = mitem.CreditToAccountName;
                        bs.Creditamount = mitem.CreditAmount;
                        bs.narration = mitem.Narration;
                        bs.Debitaccount = "";
                        bs.Debitamount = 0;
                        bs.ContraEntryDate = mitem.ContraEntryDate;
                        bs.ContraName = contraName;
                        bs.Contra = contra;
                        list.Add(bs);
                    }

                    var querydebit = db.ContraEntryDebitDetails.Where(c => c.ContraEntryDate >= fdate && c.ContraEntryDate <= tdate && c.ContraEntryNumber == citem);

                    foreach (var mitem in querydebit)
                    {
                        // Debit lines follow their entry's credit lines with number, credit side
                        // and date cleared, so a client groups them under the preceding credit
                        // rows by order alone.
                        Contraentrylist bs = new Contraentrylist();
                        bs.ContraEntryNumber = "";
                        bs.Creditaccount = "";
                        bs.Creditamount = 0;
                        bs.Debitaccount = mitem.DebitByAccountName;
                        bs.narration = mitem.Narration;
                        bs.Debitamount = mitem.DebitAmount;
                        bs.ContraEntryDate = null;
                        list.Add(bs);
                    }

                }
            });
            return Ok(list);
          
        }
        /// <summary>
        /// Same walk as the expenditure summary but summing Receipt vouchers; it covers every major
        /// group, not just the income groups the P&amp;L endpoint selects.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> PostIncomesforSummary(pandl pl)
        {
            DateTime fdate = Convert.ToDateTime(pl.fromdate);
            DateTime tdate = Convert.ToDateTime(pl.todate);

            string year = db.FinancialYearMasters.Where(c => c.Id == pl.financialyr).Select(c => c.FinancialYear).FirstOrDefault();
            List<ProfitandLossData> Incomelist = new List<ProfitandLossData>();
            var majorgroupdata = db.MajorGroupMasters.Select(c => c);
            await Task.Run(() =>
            {
                foreach (var item in majorgroupdata)
                {

                    ProfitandLossData i = new ProfitandLossData();
                    i.Code = item.MajorGroupCode;
                    i.MajoHead = item.MajorGroup;
                    List<MinorheadPLList> l = new List<MinorheadPLList>();
                    var q = db.SubHeadMasters.Where(c => c.MajorHeadCode == item.MajorGroupCode && c.Flag == true).Select(c => c);


                    foreach (var mitem in q)
                    {
                        MinorheadPLList bs = new MinorheadPLList();
                        var naame = GetAccountName(mitem.SubHeadCode);

                        // Exact match on the sub head code, Receipt vouchers only, inclusive date
                        // range, one branch.
                        var querycredit = db.tbl_AllReceiptsAndPayments.Where(c => c.AccountId == mitem.SubHeadCode && c.DebitORCredit == "Credit" && c.BranchId == pl.branchId
                                                                                   && c.VoucherType == "Receipt" && c.TransDate >= fdate && c.TransDate <= tdate).Select(c => c.Amount).Sum();
                        var querydebit = db.tbl_AllReceiptsAndPayments.Where(c => c.AccountId == mitem.SubHeadCode && c.DebitORCredit == "Debit" && c.BranchId == pl.branchId
                                                              && c.VoucherType == "Receipt" && c.TransDate >= fdate && c.TransDate <= tdate).Select(c => c.Amount).Sum();
                        MinorheadPLList hm = new MinorheadPLList { CreditBalance = querycredit, DebitBalance = querydebit, MinorHead = mitem.SubHead, MinorHeadCode = mitem.SubHeadCode };
                        l.Add(hm);
                    }
                    i.MinorHeadList = l;
                    Incomelist.Add(i);

                }

            });
            // Major groups with no flagged sub heads come back with an empty MinorHeadList.
            return Ok(Incomelist);
          
        }
    }
}
