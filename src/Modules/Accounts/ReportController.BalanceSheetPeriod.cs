/*
 * Builds balance-sheet and opening-balance figures as Web API POST actions on the shared
 * ReportController. Each action first turns the posted financial-year id into its year label
 * through FinancialYearMasters, then reads every table through the controller's db context. The
 * assets action walks major groups, then their minor groups, and sums credit and debit balances
 * either from minor-group rows or from one branch's transactions. The opening-balance action rolls
 * each active opening record forward by receipts, payments and contra entries dated before the
 * requested start date. Results come back as lists in the OK response, and nothing is written
 * back.
 */
using Application.Dal.DataModel;

using BILLING.API.Modules.Accounts.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : ApiController
    {

        [HttpPost]
        public async Task<IHttpActionResult> Getbsperiod(TrailBalanceVM tb)
        {
           

            // Looks up the year label for the posted id, but the action answers with a bodiless
            // 200 OK whatever that lookup returns.
            string finyr = await db.FinancialYearMasters.Where(c => c.Id == tb.financialyr).Select(c => c.FinancialYear).FirstOrDefaultAsync();
           

            return Ok();
        }

        [HttpPost]
        public async Task<IHttpActionResult> PostAssetsBalanceSheet(BalanceSheet bs)
        {
            // The numeric branch id decides below whether balances come from minor-group rows or
            // from that branch's transactions.
            int Branchid = Convert.ToInt32(bs.branchId);           

            string finyr = db.FinancialYearMasters.Where(c => c.Id == bs.financialyr).Select(c => c.FinancialYear).FirstOrDefault();

            List<BalanceSheetData> Assetslist = new List<BalanceSheetData>();

            // Only major groups whose code starts with "1" and ends with "2" are reported; the
            // query is deferred and runs when it is enumerated inside Task.Run.
            var majorgroupdata = db.MajorGroupMasters.Where(c => c.MajorGroupCode.StartsWith("1") && c.MajorGroupCode.EndsWith("2")).Select(c => c);

            // The nested loops run on a thread-pool thread, and awaiting that task means
            // Assetslist is fully built before it is returned.
            await Task.Run(() =>
            {
                foreach (var add in majorgroupdata)
                {
                    BalanceSheetData i = new BalanceSheetData();

                    i.Code = add.MajorGroupCode;

                    i.MajoHead = add.MajorGroup;

                    List<MinorheadList> l = new List<MinorheadList>();

                    // Minor groups are tied to the current major group through ParentId and
                    // restricted to the same year label.
                    var q = db.MinorGroupMasters.Where(c => c.ParentId == add.MajorGroupCode && c.FinancialYear == finyr).Select(c => c);

                    foreach (var mitem in q)
                    {
                        MinorheadList minor = new MinorheadList();

                        // Branch 27 takes balances from MinorGroupMasters itself, with no branch
                        // filter; every other branch sums only its own BranchTransactions rows.
                        if (Branchid == 27)
                        {
                            // A row counts when the first nine characters of its code equal the
                            // minor code, so a nine-character minor code gathers itself and every
                            // longer code that starts with it.
                            var creditbalance = db.MinorGroupMasters.Where(c => c.MinorGroupCode.Substring(0, 9) == mitem.MinorGroupCode && c.FinancialYear == finyr).Select(c => c.CreditBalance).Sum();

                            var debitbalance = db.MinorGroupMasters.Where(c => c.MinorGroupCode.Substring(0, 9) == mitem.MinorGroupCode && c.FinancialYear == finyr).Select(c => c.DebitBalance).Sum();

                            MinorheadList min = new MinorheadList()
                            {
                                CreditBalance = creditbalance,
                                DebitBalance = debitbalance,
                                MinorHead = mitem.MinorGroup,
                                MinorHeadCode = mitem.MinorGroupCode
                            };

                            l.Add(min);

                        }
                        else
                        {
                            // Uses the same nine-character prefix match, but on SubGroupCode, and
                            // limited to this branch and year.
                            var creditbalance = db.BranchTransactions.Where(c => c.SubGroupCode.Substring(0, 9) == mitem.MinorGroupCode && c.BranchId == Branchid && c.FinancialYear == finyr).Select(c => c.CreditBalance).Sum();

                            var debitbalance = db.BranchTransactions.Where(c => c.SubGroupCode.Substring(0, 9) == mitem.MinorGroupCode && c.BranchId == Branchid && c.FinancialYear == finyr).Select(c => c.DebitBalance).Sum();

                            MinorheadList min = new MinorheadList()
                            {
                                CreditBalance = creditbalance,
                                DebitBalance = debitbalance,
                                MinorHead = mitem.MinorGroup,
                                MinorHeadCode = mitem.MinorGroupCode
                            };

                            l.Add(min);
                        }
                    }

                    i.MinorHeadList = l;

                    Assetslist.Add(i);
                }




            });

            return Ok(Assetslist);
        }

        [HttpPost]
        public IHttpActionResult GetOpeningBalance(tbl_OBCBDateWiseVM bs)
        {
            string f = db.FinancialYearMasters.Where(c => c.Id == bs.financialyr).Select(c => c.FinancialYear).FirstOrDefault();
            List<tbl_OBCB> items = new List<tbl_OBCB>();
            // Both dates are parsed with the en-IN culture, which reads numeric dates day first;
            // text that cannot be parsed throws.
            DateTime fdate = DateTime.Parse(bs.fromdate, CultureInfo.CreateSpecificCulture("en-IN"));
            DateTime tdate = DateTime.Parse(bs.todate, CultureInfo.CreateSpecificCulture("en-IN"));
            // Only activity up to the day before fromdate counts toward the opening figure.
            DateTime ttdate = fdate.AddDays(-1);
            DateTime tttdate = tdate.AddDays(-1);

            // Only rows with Status true for the resolved year are rolled forward, and each one
            // yields exactly one output row.
            List<tbl_OBCB> ob = db.tbl_OBCB.Where(c => c.Status == true && c.FinancialYear == f).ToList();


            foreach (var item in ob)
            {
                // Contra entries are keyed by the id from GetMinorGroupId, compared as a string,
                // while receipts and payments match AccountID directly.
                int accId = GetMinorGroupId(item.AccountID);

                // A sum over no matching rows is null; ?? 0 turns receipts and payments into zero
                // in that case.
                var crd = db.tbl_AllReceiptsAndPayments.Where(c => c.TransDate <= ttdate && c.AccountId == item.AccountID && c.VoucherType == "Receipt").Select(c => c.Amount).Sum() ?? 0;

                var drd = db.tbl_AllReceiptsAndPayments.Where(c => c.TransDate <= ttdate && c.AccountId == item.AccountID && c.VoucherType == "Payment").Select(c => c.Amount).Sum() ?? 0;

                // Contra sums have no fallback and stay null when nothing matches, and the
                // branches below choose their formula from which of the two are null.
                var cr = db.ContraEntryCreditDetails.Where(c => c.ContraEntryDate <= ttdate && c.CreditToAccountId == accId.ToString()).Select(c => c.CreditAmount).Sum();

                var dr = db.ContraEntryDebitDetails.Where(c => c.ContraEntryDate <= ttdate && c.DebitByAccountId == accId.ToString()).Select(c => c.DebitAmount).Sum();

                decimal? pd = 0;
                decimal? sd = 0;

                // pd is receipts minus payments dated before the start date.
                pd = crd - drd;

                // sd, contra debit minus contra credit, is only set when both exist; otherwise it
                // keeps 0.
                if (dr != null && cr != null)
                {
                    sd = dr - cr;
                }

                if (pd != null)
                {
                    // With only contra credits, they are subtracted. For example, opening 1000,
                    // receipts 500, payments 200, contra credit 100 and no debit gives 1000 + 300
                    // - 100 = 1200.
                    if (cr != null && dr == null)
                    {
                        tbl_OBCB obj = new tbl_OBCB()
                        {
                            AccountID = item.AccountID,
                            AccountName = item.AccountName,
                            OpeningBalance = item.OpeningBalance + pd - cr,
                            Id = item.Id
                        };

                        items.Add(obj);
                    }
                    else if (cr == null && dr != null)
                    {
                        // With only contra debits, the debit total is added to the opening balance
                        // and pd.
                        tbl_OBCB obj = new tbl_OBCB()
                        {
                            AccountID = item.AccountID,
                            AccountName = item.AccountName,
                            OpeningBalance = item.OpeningBalance + pd + dr,
                            Id = item.Id
                        };

                        items.Add(obj);
                    }
                    else if (dr != null && cr != null)
                    {
                        // With both present, the net sd is added, so debit 300 and credit 100
                        // raise the balance by 200.
                        tbl_OBCB obj = new tbl_OBCB()
                        {
                            AccountID = item.AccountID,
                            AccountName = item.AccountName,
                            OpeningBalance = item.OpeningBalance + pd + sd,
                            Id = item.Id
                        };

                        items.Add(obj);
                    }
                    else
                    {
                        // With no contra entries at all, only the receipts-minus-payments change
                        // is applied.
                        tbl_OBCB obj = new tbl_OBCB()
                        {
                            AccountID = item.AccountID,
                            AccountName = item.AccountName,
                            OpeningBalance = item.OpeningBalance + pd,
                            Id = item.Id
                        };

                        items.Add(obj);
                    }
                }
                else
                {
                    // When pd is null, the stored opening balance is returned unchanged.
                    tbl_OBCB obj = new tbl_OBCB()
                    {
                        AccountID = item.AccountID,
                        AccountName = item.AccountName,
                        OpeningBalance = item.OpeningBalance,
                        Id = item.Id
                    };

                    items.Add(obj);
                }
            }



            return Ok(items);
        }






    }
}
