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
        /// <summary>
        /// For each active row of the chosen financial year, computes the balance at the end of the
        /// range. The result is returned in the OpeningBalance field, and nothing is saved.
        /// Example: opening 1000, receipts 500, payments 200, contra credit 100, contra debit 50
        /// gives 1000 + 300 - 100 + 50 = 1250.
        /// </summary>
        [HttpPost]
        public IHttpActionResult GetClosingBalance(tbl_OBCBDateWiseVM bs)
        {
            var finyr = db.FinancialYearMasters.Where(c => c.Id == bs.financialyr).Select(c => c.FinancialYear).FirstOrDefault();
            List<tbl_OBCB> rrtbl  = new List<tbl_OBCB>();
            DateTime fdate = DateTime.Parse(bs.fromdate, CultureInfo.CreateSpecificCulture("en-IN"));
            DateTime tdate = DateTime.Parse(bs.todate, CultureInfo.CreateSpecificCulture("en-IN"));
            DateTime dayBeforeFrom = fdate.AddDays(-1);
            DateTime dayBeforeTo = tdate.AddDays(-1);
            List<tbl_OBCB> gt = db.tbl_OBCB.Where(c => c.Status == true && c.FinancialYear == finyr).ToList();
            tbl_OBCB rtbl;
            tbl_OBCB rtb2;
            tbl_OBCB rtb3;
            foreach (var item in gt)
            {
               
                // Contra rows are keyed by minor group ID, found by treating AccountID as a minor
                // group code. An unmatched code gives 0, which is then compared as "0".
                int accId = GetMinorGroupId(item.AccountID);
                
                // A Sum over no rows returns null in the query, so receipts and payments are
                // coalesced to 0. The contra sums are not coalesced, and null there means no
                // contra rows in range.
                var receiptTotal =  db.tbl_AllReceiptsAndPayments.Where(c => c.TransDate >= fdate && c.TransDate <=tdate && c.AccountId == item.AccountID && c.VoucherType == "Receipt" ).Sum(c => c.Amount) ?? 0;
                var paymentTotal = db.tbl_AllReceiptsAndPayments.Where(c => c.TransDate >= fdate && c.TransDate <=tdate && c.AccountId == item.AccountID && c.VoucherType == "Payment").Sum(c => c.Amount) ?? 0;
               
                var contraCredit = db.ContraEntryCreditDetails.Where(c => c.ContraEntryDate >= fdate &&c.ContraEntryDate <=tdate && c.CreditToAccountId ==accId.ToString()).Sum(c => c.CreditAmount);
                var contraDebit = db.ContraEntryDebitDetails.Where(c => c.ContraEntryDate >= fdate && c.ContraEntryDate <= tdate && c.DebitByAccountId == accId.ToString()).Sum(c => c.DebitAmount);
                decimal? netReceipts = 0;
                decimal? contraNet = 0;
                
                netReceipts = receiptTotal - paymentTotal;
                if (contraCredit != null && contraDebit != null)
                {
                    
                    contraNet = contraCredit - contraDebit;
                   
                }
                if (netReceipts != null)
                {
                    
                    // Each branch treats a null contra sum as absent. The credit sum is subtracted
                    // and the debit sum is added.
                    if (contraCredit != null && contraDebit == null)
                    {
                       
                         rtbl =
                            new tbl_OBCB
                            {
                                AccountID = item.AccountID,
                                AccountName = item.AccountName,
                                OpeningBalance = (item.OpeningBalance + netReceipts) - contraCredit,
                                Id = item.Id
                            };


                        rrtbl.Add(rtbl);
                       
                        continue;
                    }
                    if (contraCredit == null && contraDebit != null)
                    {
                       
                         rtb2 =
                            new tbl_OBCB
                            {
                                AccountID = item.AccountID,
                                AccountName = item.AccountName,
                                OpeningBalance = (item.OpeningBalance + netReceipts) + contraDebit,
                                Id = item.Id
                            };


                        rrtbl.Add(rtb2);
                        continue;
                    }
                    if(contraCredit != null && contraDebit!= null)
                    {
                         rtb3 =
                            new tbl_OBCB
                            {
                                AccountID = item.AccountID,
                                AccountName = item.AccountName,
                                OpeningBalance = (item.OpeningBalance + netReceipts - contraCredit) + contraDebit,
                                Id = item.Id
                            };


                        rrtbl.Add(rtb3);
                        continue;
                    }
                    else
                    {
                      
                        // Reached only when both contra sums are null.
                        tbl_OBCB rtb1 =
                           new tbl_OBCB
                           {
                               AccountID = item.AccountID,
                               AccountName = item.AccountName,
                               OpeningBalance = item.OpeningBalance + netReceipts,
                               Id = item.Id
                           };


                        rrtbl.Add(rtb1);

                    }


                }
                else
                {
                    if (contraCredit != null && contraDebit == null)
                    {

                        tbl_OBCB rtb4=
                           new tbl_OBCB
                           {
                               AccountID = item.AccountID,
                               AccountName = item.AccountName,
                               OpeningBalance = item.OpeningBalance - contraCredit,
                               Id = item.Id
                           };


                        rrtbl.Add(rtb4);
                        continue;


                    }
                    if (contraCredit == null && contraDebit != null)
                    {
                        
                        tbl_OBCB rtb5 =
                          new tbl_OBCB
                          {
                              AccountID = item.AccountID,
                              AccountName = item.AccountName,
                              OpeningBalance = item.OpeningBalance + contraDebit,
                              Id = item.Id
                          };


                        rrtbl.Add(rtb5);
                        continue;

                    }
                    if (contraCredit != null && contraDebit != null)
                    {
                       
                        tbl_OBCB rtb6 =
                          new tbl_OBCB
                          {
                              AccountID = item.AccountID,
                              AccountName = item.AccountName,
                              OpeningBalance = item.OpeningBalance - contraCredit + contraDebit,
                              Id = item.Id
                          };


                        rrtbl.Add(rtb6);
                        continue;
                    }
                    else
                    {
                        tbl_OBCB rtb7 =
                        new tbl_OBCB
                        {
                            AccountID = item.AccountID,
                            AccountName = item.AccountName,
                            OpeningBalance = item.OpeningBalance,
                            Id = item.Id
                        };


                        rrtbl.Add(rtb7);
                    }

                    
                }
                
                
            }

            return Ok(rrtbl);
        }

        /// <summary>
        /// Both lookups return 0 when no minor group has the code, because FirstOrDefault on an int
        /// yields 0.
        /// </summary>
        private int GetCreditToMinorGroupId(string creditToAccountId)
        {
            var minorGroupId = db.MinorGroupMasters.Where(c => c.MinorGroupCode == creditToAccountId).Select(c => c.ID).FirstOrDefault();
            return minorGroupId;
        }

        private int GetMinorGroupId(string minorGroupCode)
        {
            var minorGroupId = db.MinorGroupMasters.Where(c => c.MinorGroupCode == minorGroupCode).Select(c => c.ID).FirstOrDefault();
            return minorGroupId;
        }
   
        /// <summary>
        /// id is the financial year's Id. Convert.ToInt32 gives 0 for null and throws on
        /// non-numeric text. Unlike GetClosingBalance, rows of every Status are returned.
        /// </summary>
        [HttpGet]
        public IHttpActionResult getObCb([FromUri(Name = "id")] string date)
        {
            List< tbl_OBCB> rrtbl = new List<tbl_OBCB>();
            int fy = Convert.ToInt32(date);
            var finyr = db.FinancialYearMasters.Where(c => c.Id == fy).Select(c => c.FinancialYear).FirstOrDefault();

            List<tbl_OBCB> gt = db.tbl_OBCB.Where(c => c.FinancialYear == finyr).ToList();
            foreach( var s in gt)
            {
                // Copies into new objects, so the response carries only these fields set.
                tbl_OBCB rtbl =
                             new tbl_OBCB
                             {
                                 FinancialYear = s.FinancialYear,
                                 Status = s.Status,
                                 AccountID = s.AccountID,
                                 AccountName = s.AccountName,
                                 ClosingBalance = s.ClosingBalance,
                                 OpeningBalance = s.OpeningBalance,
                                 Id = s.Id
                             };


                rrtbl.Add(rtbl);
            }
            

            return Ok(rrtbl);
        }


        /// <summary>
        /// Sums debit amounts for account "1032-2" dated strictly before fdate. Every
        /// ReceiptDebitDetails row is loaded and its string date is parsed with en-IN. Returns 0
        /// when nothing matches.
        /// </summary>
        private decimal? getobtatal(DateTime fdate)
        {
            List<ReceiptDebitDetail> rrevm = db.ReceiptDebitDetails.ToList();
            DateTime Perioddate1 = fdate;
            decimal? total = 0;
            foreach (var result in rrevm)
            {
                Models.CashbookReceipt model = new Models.CashbookReceipt();
                DateTime Receiptdate = DateTime.Parse(result.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                if (Receiptdate < fdate && result.DebitByAccountId == "1032-2") total += result.DebitAmount;
                
            }
            return total;
        }

        /// <summary>
        /// Lists each journal entry as its credit lines followed by its debit lines. Only credit
        /// lines carry the entry number; debit lines leave it blank and belong to the number shown
        /// above them.
        /// </summary>
        [HttpGet, Route("api/Report/GetJournalEntryDetails/")]
        public async Task<IHttpActionResult> GetJournalEntryDetails()
        {
            List<Models.Journalentrylist> List = new List<Journalentrylist>();
            // Distinct imposes no order, so entry order is whatever the database returns. Numbers
            // that have debit lines but no credit line never appear.
            var distinctJEnum = db.JournalEntryCreditDetails.Select(c => c.JournalEntryNumber).Distinct().ToList();
            // The loop runs on one pool thread, so db serves one query at a time. Each entry
            // number costs two queries.
            await Task.Run(() =>
            {
                foreach (var citem in distinctJEnum)
                {
                    var results = db.JournalEntryCreditDetails.Where(c => c.JournalEntryNumber == citem);
                    foreach (var item in results)
                    {
                        Models.Journalentrylist Obj = new Models.Journalentrylist();
                        Obj.JournalEntryNumber = item.JournalEntryNumber.ToString();
                        Obj.Creditaccount = item.CreditToAccountName;
                        Obj.Creditamount = item.CreditAmount;
                        Obj.narration = item.Narration;

                        Obj.Debitaccount = "";
                        Obj.Debitamount = 0;
                        List.Add(Obj);
                    }

                    var results1 = db.JournalEntryDebitDetails.Where(c => c.JournalEntryNumber == citem);
                    foreach (var item in results1)
                    {
                        Models.Journalentrylist Obj = new Models.Journalentrylist();
                        Obj.JournalEntryNumber = "";
                        Obj.Creditaccount = "";
                        Obj.Creditamount = 0;

                        Obj.Debitaccount = item.DebitByAccountName;
                        Obj.narration = item.Narration;
                        Obj.Debitamount = item.DebitAmount;
                        List.Add(Obj);
                    }
                }
            });
            return Ok(List);
        }
    }




}
