/*
 * Serves read-only accounting report data over HTTP, each action querying the Entity Framework
 * context `db` and returning the rows or an assembled report as JSON through Ok. Accounts, minor
 * groups and major groups are linked by hyphenated code prefixes, and most filters work by
 * comparing code prefixes or lengths rather than by foreign keys. The depreciation actions pass
 * each row's sub-head code through GetAssetSubHead to swap it for a readable name. The three
 * statement actions share one pattern: pick major groups by the first and last digit of their
 * code, then for each flagged minor group under them sum credit and debit amounts from the
 * receipts-and-payments table for one branch and date range.
 */
using Application.Dal.DataModel;
using BILLING.API.Modules.Accounts.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : ApiController
    {
        //Sundry Creditors
        [HttpGet]
        [Route("api/Report/PostSundryCreditors/")]
        public async Task<IHttpActionResult> PostSundryCreditors()
        {
            // Keeps payment credit rows whose credited account code begins with the six characters
            // "1121-2", so for example "1121-2-5" matches but "1121-3-5" does not.
            var pamentdata = 
                await Task.Run(() =>
                (from c in db.PaymentCreditDetails
                 where c.CreditToAccountId.Substring(0, 6) == "1121-2"
                 select c).ToList());

            return Ok(pamentdata);
        }

        //  DEPRECIATION
        //Tangible Assets - 1102
        [HttpPost]
        [Route("api/Report/PostDepreciationTangible/")]
        public async Task<IHttpActionResult> PostDepreciationTangible()
        {
            string code = "1102";
            // Runs synchronously when ToList is called, and the list is then updated in memory one
            // row at a time.
            var tangibledata = (from c in db.DepreciationOfAssets where c.AssetsMajorHead == code  select c).ToList();
            foreach (var item in tangibledata)
            {
                // Overwrites the sub-head code with its minor group name, so the JSON carries
                // names rather than codes; the value becomes null when no minor group has that
                // code.
                item.AssetsSubHead = await GetAssetSubHead(item.AssetsSubHead);
               
            }
            return Ok(tangibledata);
        }

        //In-Tangible Assets - 1112
        [HttpPost]
        [Route("api/Report/PostDepreciationInTangible/")]
        public async Task<IHttpActionResult> PostDepreciationInTangible()
        {
            string code = "1112";
            // Same flow as the tangible report, differing only in the major head code "1112".
            var intangibledata = (from c in db.DepreciationOfAssets where c.AssetsMajorHead == code select c).ToList();
            foreach (var item in intangibledata)
            {
                item.AssetsSubHead = await GetAssetSubHead(item.AssetsSubHead);

            }
            return Ok(intangibledata);
        }


        //Sub Head Assets
        private async Task<string> GetAssetSubHead(string assetsSubHead)
        {
            // Looks up the display name of one minor group by exact code match; FirstOrDefault
            // gives null for an unknown code, and for a duplicated code it gives the name of
            // whichever row the database returns first.
            var subhead = Task.Run(() =>
                (from c in db.MinorGroupMasters
                 where c.MinorGroupCode == assetsSubHead
                 select c.MinorGroup).FirstOrDefault());

            return subhead.Result;
        }



        // GET Minor Groups
        [HttpGet]
        [Route("api/Report/GetMinorGroupsForSchedules/")]
        public async Task<IHttpActionResult> GetMinorGroupsForSchedules()
        {
            // Code length picks the schedule level: a six-character code such as "1132-2" or a
            // seven-character one qualifies, while longer ledger-level codes are left for
            // GetLedgersfromMinorgroups.
            var minorgroupsforschedules = await Task.Run(() => (from c in db.MinorGroupMasters
                                                                where c.MinorGroupCode.Length == 6 || c.MinorGroupCode.Length == 7
                                                                select c).ToList());
            return Ok(minorgroupsforschedules);
        }


        // GET Ledgers
        [HttpGet]
        [Route("api/Report/GetLedgersfromMinorgroups/")]
        public async Task<IHttpActionResult> GetLedgersfromMinorgroups()
        {
            // Takes the complement of the schedule filter above for codes longer than seven
            // characters, so together the two actions split minor groups at the seven-character
            // boundary.
            var minorgroupsforledgers = await Task.Run(() => (from c in db.MinorGroupMasters
                                                              where c.MinorGroupCode.Length > 7
                                                              select c).ToList());
            return Ok(minorgroupsforledgers);
        }


        //Banks for Reconcillation for Receipts
        [HttpGet]
        [Route("api/Report/PostBanksforReconcilRcpts/")]
        public async Task<IHttpActionResult> PostBanksforReconcilRcpts()
        {
            // Lists bank accounts under the "1132-2" prefix; the length test drops the parent
            // "1132-2" code itself, and "1132-2-1" is excluded by name, so "1132-2-3" is returned
            // but neither of those two is.
            var bankslist = await Task.Run(() => (from c in db.MinorGroupMasters
                                                    where c.MinorGroupCode.Substring(0, 6) == "1132-2" && c.MinorGroupCode != "1132-2-1"
                                                    && c.MinorGroupCode.Length > 6
                                                    select c).ToList());
            return Ok(bankslist);
        }


      //Profit & Loss Account.
        //Expenditure
        [HttpPost]
        public async Task<IHttpActionResult> PostExpenditureforProfitandLoss(pandl pl)
        {
            // Both bounds are parsed from the request strings and applied inclusively to TransDate
            // further down.
            DateTime fdate = Convert.ToDateTime(pl.fromdate);
            DateTime tdate = Convert.ToDateTime(pl.todate);
            string year = (from c in db.FinancialYearMasters where c.Id == pl.financialyr select c.FinancialYear).FirstOrDefault();

            List<ProfitandLossData> Incomelist = new List<ProfitandLossData>();
            // Selects expenditure major groups as codes that start and end with "2"; the query
            // stays deferred and only runs when the loop below enumerates it inside Task.Run.
            var majorgroupdata = from c in db.MajorGroupMasters where c.MajorGroupCode.StartsWith("2") && c.MajorGroupCode.EndsWith("2") select c;

            await Task.Run(() =>
            {
                foreach (var item in majorgroupdata)
                {
                    ProfitandLossData i = new ProfitandLossData();
                    i.Code = item.MajorGroupCode;
                    i.MajoHead = item.MajorGroup;
                    List<MinorheadPLList> l = new List<MinorheadPLList>();
                    // Only minor groups with Flag set to true appear in the report; a major group
                    // with none still gets an entry with an empty MinorHeadList.
                    var q = from c in db.MinorGroupMasters where c.ParentId == item.MajorGroupCode && c.Flag == true select c;

                    foreach (var mitem in q)
                    {
                        MinorheadPLList bs = new MinorheadPLList();
                        // Matches a transaction to a minor group when the first nine characters of
                        // its account id equal the minor group code, so all ledger accounts nested
                        // under that code roll up into its totals.
                        var creditbal = from c in db.tbl_AllReceiptsAndPayments
                                        where c.AccountId.Substring(0, 9) == mitem.MinorGroupCode && c.DebitORCredit == "Credit" && c.BranchId == pl.branchId &&
                                        c.TransDate >= fdate && c.TransDate <= tdate
                                        select c.Amount;

                        // Same filter as the credit query with "Debit" instead; both stay deferred
                        // until Sum runs each one as its own database query, so each minor group
                        // costs two round trips.
                        var dt = from c in db.tbl_AllReceiptsAndPayments
                                 where c.AccountId.Substring(0, 9) == mitem.MinorGroupCode && c.DebitORCredit == "Debit" && c.BranchId == pl.branchId &&
                                 c.TransDate >= fdate && c.TransDate <= tdate
                                 select c.Amount;
                                
                        // Credit and debit are reported as separate totals; any netting of the two
                        // is left to the caller.
                        MinorheadPLList hm = new MinorheadPLList() { CreditBalance = creditbal.Sum(), DebitBalance =  dt.Sum(), MinorHead = mitem.MinorGroup, MinorHeadCode = mitem.MinorGroupCode };
                        l.Add(hm);
                    }
                    i.MinorHeadList = l;
                    Incomelist.Add(i);

                }
            });


            return Ok(Incomelist);
        }


        //Equity & Liabilities Balance Sheet
        [HttpPost]
        public async Task<IHttpActionResult> PostNewEquityLiabilityBalanceSheet(pandl pl)
        {
            DateTime fdate = Convert.ToDateTime(pl.fromdate);
            DateTime tdate = Convert.ToDateTime(pl.todate);
            string year = (from c in db.FinancialYearMasters where c.Id == pl.financialyr select c.FinancialYear).FirstOrDefault();
            List<ProfitandLossData> Incomelist = new List<ProfitandLossData>();
            // Same flow as the expenditure report, but major groups are chosen by codes that start
            // and end with "1".
            var majorgroupdata = from c in db.MajorGroupMasters where c.MajorGroupCode.StartsWith("1") && c.MajorGroupCode.EndsWith("1") select c;

            await Task.Run(() =>
            {
                foreach (var item in majorgroupdata)
                {
                    ProfitandLossData i = new ProfitandLossData();
                    i.Code = item.MajorGroupCode;
                    i.MajoHead = item.MajorGroup;
                    List<MinorheadPLList> l = new List<MinorheadPLList>();
                    var q = from c in db.MinorGroupMasters where c.ParentId == item.MajorGroupCode && c.Flag == true select c;

                    foreach (var mitem in q)
                    {
                        MinorheadPLList bs = new MinorheadPLList();

                       
                        // Looks up the account name for the minor group code before the totals are
                        // computed.
                        string name = GetAccountName(mitem.MinorGroupCode);
                        // Credits for this minor group within the branch and the inclusive date
                        // range, matched on the nine-character account id prefix.
                        var creditbal = from c in db.tbl_AllReceiptsAndPayments
                                        where c.AccountId.Substring(0, 9) == mitem.MinorGroupCode && c.DebitORCredit == "Credit" && 
                                        c.BranchId == pl.branchId && c.TransDate >= fdate && c.TransDate <= tdate
                                        select c.Amount;

                        var dt = from c in db.tbl_AllReceiptsAndPayments
                                 where c.AccountId.Substring(0, 9) == mitem.MinorGroupCode && c.DebitORCredit == "Debit" && 
                                 c.BranchId == pl.branchId && c.TransDate >= fdate && c.TransDate <= tdate
                                 select c.Amount;

                        MinorheadPLList hm = new MinorheadPLList() { CreditBalance = creditbal.Sum(), DebitBalance = dt.Sum(), MinorHead = mitem.MinorGroup, MinorHeadCode = mitem.MinorGroupCode };
                        l.Add(hm);



                    }
                    i.MinorHeadList = l;
                    Incomelist.Add(i);

                }
            }
            );


            return Ok(Incomelist);
        }


        //Assets Balance Sheet
        [HttpPost]
        public async Task<IHttpActionResult> PostNewAssetsBalanceSheet(pandl pl)
        {
            DateTime fdate = Convert.ToDateTime(pl.fromdate);
            DateTime tdate = Convert.ToDateTime(pl.todate);
            string year = (from c in db.FinancialYearMasters where c.Id == pl.financialyr select c.FinancialYear).FirstOrDefault();
            List<ProfitandLossData> Incomelist = new List<ProfitandLossData>();
            // Same flow again, with codes that start with "1" and end with "2", which separates
            // assets from the equity and liabilities groups that end with "1".
            var majorgroupdata = from c in db.MajorGroupMasters where c.MajorGroupCode.StartsWith("1") && c.MajorGroupCode.EndsWith("2") select c;

            await Task.Run(() =>
            {
                foreach (var item in majorgroupdata)
                {
                    ProfitandLossData i = new ProfitandLossData();
                    i.Code = item.MajorGroupCode;
                    i.MajoHead = item.MajorGroup;
                    List<MinorheadPLList> l = new List<MinorheadPLList>();
                    var q = from c in db.MinorGroupMasters where c.ParentId == item.MajorGroupCode && c.Flag == true select c;

                    foreach (var mitem in q)
                    {
                        MinorheadPLList bs = new MinorheadPLList();

                        string name =  GetAccountName(mitem.MinorGroupCode);
                        // Totals use the same prefix, branch and date filters as the other two
                        // statements, so the three reports stay comparable for one request.
                        var creditbal = from c in db.tbl_AllReceiptsAndPayments
                                        where c.AccountId.Substring(0, 9) == mitem.MinorGroupCode && c.DebitORCredit == "Credit" && 
                                        c.BranchId == pl.branchId && c.TransDate >= fdate && c.TransDate <= tdate
                                        select c.Amount;

                        var dt = from c in db.tbl_AllReceiptsAndPayments
                                 where c.AccountId.Substring(0, 9) == mitem.MinorGroupCode && c.DebitORCredit == "Debit" && 
                                 c.BranchId == pl.branchId && c.TransDate >= fdate && c.TransDate <= tdate
                                 select c.Amount;

                        MinorheadPLList hm = new MinorheadPLList() { CreditBalance = creditbal.Sum(), DebitBalance =  dt.Sum(), MinorHead = mitem.MinorGroup, MinorHeadCode = mitem.MinorGroupCode };
                        l.Add(hm);



                    }
                    i.MinorHeadList = l;
                    Incomelist.Add(i);

                }

            });


            // Returns the assembled list in major group order as enumerated from the database,
            // each entry holding its per-minor-group credit and debit totals.
            return Ok(Incomelist);
        }



    }
}
