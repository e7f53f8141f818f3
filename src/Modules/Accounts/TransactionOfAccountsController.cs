/*
 * Serves accounts endpoints that hand out next voucher numbers, compute and post asset
 * depreciation, set realisation dates on receipts and payments, and record cash book closings.
 * Each controller instance owns one CpsEntities context, which every action and helper shares and
 * which is disposed with the controller. The depreciation action first resolves the subhead's code
 * and parent through the two private helpers and reads the master row. It then saves a
 * depreciation record and writes the new debit balance back to that same master row.
 */
using Application.Dal.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web;
using System.Web.Http;
using System.Threading.Tasks;
using System.Data.Entity;
using System.Data.Common;
using BILLING.API.Modules.Accounts.Models;

namespace BILLING.API.Modules.Accounts
{
    public class TransactionOfAccountsController : ApiController
    {
        /// <summary>
        /// One context per controller instance, released in Dispose.
        /// </summary>
        private CpsEntities db = new CpsEntities();

        /// <summary>
        /// Adds one to the largest ReceiptNumber. Convert.ToInt32 maps a null result to zero, so a
        /// null maximum yields 1 and a maximum of 41 yields 42.
        /// </summary>
        public IHttpActionResult GetNewReceiptNumber()
        {
            var result = db.ReceiptCreditDetails.Max(c => c.ReceiptNumber);
            int x = Convert.ToInt32(result) + 1;
            return Ok(x);
        }
        public IHttpActionResult GetNewPaymentNumber()
        {
            // Unlike the other number getters, this takes the PaymentNumber from the row with the
            // highest ID, not the largest number, and adds one. With no rows, FirstOrDefault gives
            // a default that Convert.ToInt32 turns into 0, so the result is 1.
            var result = (db.PaymentDebitDetails.OrderByDescending(c=>c.ID).Select(c => c.PaymentNumber)).FirstOrDefault();
            int x = Convert.ToInt32(result) + 1;
            return Ok(x);
        }
        public IHttpActionResult GetNewJournalEntryNumber()
        {
            // Same scheme as receipts: the largest JournalEntryNumber plus one.
            var result = db.JournalEntryCreditDetails.Max(c => c.JournalEntryNumber);
            int x = Convert.ToInt32(result) + 1;
            return Ok(x);
        }
        public IHttpActionResult GetNewContraEntryNumber()
        {
            // The largest ContraEntryNumber plus one, as for receipts and journals.
            var result = db.ContraEntryCreditDetails.Max(c => c.ContraEntryNumber);
            int x = Convert.ToInt32(result) + 1;
            return Ok(x);
        }

        [Route("api/TransactionOfAccounts/GetAssetsSubHeads/")]
        public async Task<IHttpActionResult> GetAssetsSubHeads()
        {

            // Keeps master rows whose code starts with one of the three six-character prefixes, so
            // a code such as 1102-2-5 matches. Task.Run moves the blocking ToList onto a pool
            // thread, but the query still uses the shared context.
            var assetssubhead = await Task.Run(() => (from c in db.MinorGroupMasters where c.MinorGroupCode.Substring(0, 6) == "1102-1" || c.MinorGroupCode.Substring(0, 6) == "1102-2" || c.MinorGroupCode.Substring(0, 6) == "1102-3" select c).ToList());
            return Ok(assetssubhead);
        }

        [HttpPost]
        [Route("api/TransactionOfAccounts/PostDeprecationData/")]
        public async Task<IHttpActionResult> PostDeprecationData(DepreciationDataViewModel depredata)
        {
            // The rate is a percentage, so the depreciation amount is divided by 100.
            int scale = 100;
            
            {
                List<DepreciationofAssets> list = new List<DepreciationofAssets>();
                DepreciationofAssets da = new DepreciationofAssets();

                // Both helpers find the master row whose ID, as text, equals the posted
                // AssetsSubHead. A missing row gives a null code and a NotFound response.
                var assetsubhead = GetAssetSubHeadCode(depredata.AssetsSubHead);
                var assetmajorhead = GetAssetMajorHeadCode(depredata.AssetsSubHead);
                if (assetsubhead == null)
                {
                    return NotFound();
                }
                decimal? reteofdep = depredata.RateofDepreciation;
                // Reads the full master row by its code. assetsubhead is known to be non-null here
                // because of the check above.
                var assetdata = (from c in db.MinorGroupMasters where c.MinorGroupCode == assetsubhead.ToString() select c).FirstOrDefault();

                decimal? OpeningBal = assetdata.OpeningBalance;
                decimal? balbeforedep = assetdata.DebitBalance;

                da.AssetsSubHead = assetsubhead.ToString();
                da.AssetsMajorHead = assetmajorhead;
                da.RateofDepreciation = reteofdep;
                da.OpeningBalance = OpeningBal;
                da.BalanceBeforeDepreciation = balbeforedep;
                

                // Additions are the debit balance minus the opening balance, so 1500 debit and
                // 1000 opening give 500. They stay null when the debit balance is zero.
                if(assetdata.DebitBalance != 0)
                {
                    decimal? addondr = assetdata.DebitBalance - assetdata.OpeningBalance;
                    da.Additions = addondr;
                }

                // Depreciation is based on the opening balance, not the debit balance: an opening
                // balance of 1000 at rate 10 gives 1000 * 10 / 100 = 100. A null rate or null
                // opening balance makes the amount null.
                decimal? depreciationamt = (assetdata.OpeningBalance * reteofdep / scale);
                da.DepreciationAmount = depreciationamt;

                if(assetdata.DebitBalance != 0)
                {
                    // With a debit balance of 1500 and depreciation of 100, this leaves 1400.
                    decimal? drbal = assetdata.DebitBalance - depreciationamt;
                    da.BalanceAfterDepreciation = drbal;
                }

                
                list.Add(da);
               
                // Maps the computed fields onto the stored depreciation entity.
                DepreciationOfAsset depasset = new DepreciationOfAsset
                {
                    AssetsSubHead = da.AssetsSubHead,
                    AssetsMajorHead = da.AssetsMajorHead,
                    RateofDepreciation = da.RateofDepreciation,
                    OpeningBalance = da.OpeningBalance,
                    Additions = da.Additions,
                    DepreciationAmount = da.DepreciationAmount,
                    BalanceBeforeDepreciation = da.BalanceBeforeDepreciation,
                    BalanceAfterDepreciation = da.BalanceAfterDepreciation

                };
                // Only a nonzero debit balance saves anything. A zero balance skips both writes
                // and returns Ok with the text null.
                if (assetdata.DebitBalance != 0)
                {
                    db.DepreciationOfAssets.Add(depasset);
                    // The depreciation record is saved first. The master row's debit balance is
                    // then replaced with the after-depreciation figure and saved by a second
                    // SaveChanges.
                    await Task.Run(() => db.SaveChanges());

                    var assetdebitbalance = db.MinorGroupMasters.Where(c => c.MinorGroupCode == assetsubhead.ToString()).FirstOrDefault();
                    assetdebitbalance.DebitBalance = depasset.BalanceAfterDepreciation;

                    db.Entry(assetdebitbalance).State = EntityState.Modified;
                    db.SaveChanges();

                    return Ok();
                }
                
            }
            // Reached only when the debit balance is zero, and returns the string null rather than
            // an empty body.
            return Ok("null");

        }


        [HttpPost]
        [Route("api/TransactionOfAccounts/PostUpdateReceiptData/")]
        public async Task<IHttpActionResult> PostUpdateReceiptData(UpdateReceiptDataViewModel uprepdata)
        {
            // Every credit detail row that shares the receipt number gets the same realisation
            // date.
            var receiptno = uprepdata.ReceiptNumber;
            var receiptdetails = (from c in db.ReceiptCreditDetails where c.ReceiptNumber == receiptno select c).ToList();
            foreach (var items in receiptdetails)
            {
                items.RealisationDate = uprepdata.RealisationDate;
                db.Entry(items).State = EntityState.Modified;

                // Saves after each row, so rows are written one at a time. If no rows match,
                // nothing is saved and Ok is still returned.
                await Task.Run(() => db.SaveChanges());
            }

            return Ok();

        }

        [HttpPost]
        [Route("api/TransactionOfAccounts/PostUpdatePaymentData/")]
        public async Task<IHttpActionResult> PostUpdatePaymentData(UpdatePaymentDataViewModel uppaydata)
        {
            // Works like the receipt update, but on the payment debit detail rows that match the
            // payment number.
            var paymentno = uppaydata.PaymentNumber;
            var paymentdetails = (from c in db.PaymentDebitDetails where c.PaymentNumber == paymentno select c).ToList();
            foreach (var items in paymentdetails)
            {
                items.RealisationDate = uppaydata.RealisationDate;
                db.Entry(items).State = EntityState.Modified;

                await Task.Run(() => db.SaveChanges());
            }

            return Ok();

        }

        [HttpPost]
        [Route("api/TransactionOfAccounts/PostCashBookClosingData/")]
        public async Task<IHttpActionResult> PostCashBookClosingData(CashBookClosingViewModel closingdate)
        {
            // Takes the credit balance of the master row with code 1132-2-2 as the current bank
            // balance. If no such row exists, the value is null.
            var bankcurrentbalance = (db.MinorGroupMasters.Where(c => c.MinorGroupCode == "1132-2-2").Select(c => c.CreditBalance)).FirstOrDefault();
            CashBookClosing cbc = new CashBookClosing
            {
                CashBookClosingDate = closingdate.CashBookClosingDate,
                CurrentBankBalance = bankcurrentbalance
            };
            db.CashBookClosings.Add(cbc);
            await Task.Run(() => db.SaveChanges());

            return Ok();
        }

        /// <summary>
        /// Returns object, so callers must call ToString on the result. The match converts each ID
        /// to text, so the input must be its exact decimal form: "12" matches but "012" does not.
        /// </summary>
        private object GetAssetSubHeadCode(string assetsSubHead)
        {
            var id = assetsSubHead;
            var assetsubheadcode = (from c in db.MinorGroupMasters where c.ID.ToString() == id select c.MinorGroupCode).FirstOrDefault();
            return assetsubheadcode;
        }
        /// <summary>
        /// Same lookup as GetAssetSubHeadCode, but returns the row's ParentId, which the
        /// depreciation record stores as the major head.
        /// </summary>
        private string GetAssetMajorHeadCode(string assetsSubHead)
        {
            var id = assetsSubHead;
            var assetmajorheadcode = (from c in db.MinorGroupMasters where c.ID.ToString() == id select c.ParentId).FirstOrDefault();
            return assetmajorheadcode;
        }

        /// <summary>
        /// Disposes the shared context when the controller itself is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
