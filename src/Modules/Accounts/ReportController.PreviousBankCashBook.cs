/*
 * Works out, for three bank ledger accounts with fixed account codes, a net balance from
 * everything dated before a given date: receipts debited to the account, minus payments credited
 * from it, minus contra credits, plus contra debits. The one GET action reads the first
 * comma-separated date from the route. For each account it loads every matching receipt, payment
 * and contra row into memory, sums the rows that fall before that date in C# loops, and returns
 * the three results as one anonymous object. Receipt and payment rows match on the account code
 * itself, while contra rows match on the text form of the ID of the sub-head record that has that
 * code.
 */
using Application.Dal.DataModel;
using BILLING.API.Modules.Accounts.Models;
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : ApiController
    {
        /// <summary>
        /// Entity context used by every query in the action; Web API creates a new controller
        /// instance for each request, so requests do not share this context.
        /// </summary>
        private CpsEntities db = new CpsEntities();
        [HttpGet]
        [Route("api/Report/getPrevRecandPayBankCashbook/{datee}")]
        public async Task<IHttpActionResult> getPrevRecandPayBankCashbook(string datee)
        {
            try
            {
                // Only dates[0] is used and any later parts are ignored; the en-IN culture reads
                // the day before the month, and empty or unparsable text throws FormatException.
                string[] dates = datee.Split(new char[] { ',' });
                DateTime fdate = DateTime.Parse(dates[0], CultureInfo.CreateSpecificCulture("en-IN"));


                // ReceiptDate is text and is parsed with the same culture below, so the date
                // filter runs after ToList, on the rows in memory, and not in the database query.
                var fedbankbookreceiptt = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == "1001-A-002").ToList();
                var icicibankbookreceiptt = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == "1001-A-003").ToList();
                var indusbankbookreceiptt = db.ReceiptDebitDetails.Where(c => c.DebitByAccountId == "1001-A-004").ToList();
                // These sums are nullable, so a single row with a null amount makes its sum null
                // from then on, and that null carries into the final value for that account.
                decimal? fedobbanktotalrec = 0;
                decimal? iciciobbanktotalrec = 0;
                decimal? indusobbanktotalrec = 0;

                foreach (var item in fedbankbookreceiptt)
                {
                    DateTime Receiptdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    // The comparison is strictly less than, so entries dated on fdate itself are
                    // left out; the result is the balance as it stood at the start of that day.
                    if (Receiptdate < fdate)
                    {
                        fedobbanktotalrec = fedobbanktotalrec + item.DebitAmount;
                    }
                }
                foreach (var item in icicibankbookreceiptt)
                {
                    DateTime Receiptdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    if (Receiptdate < fdate)
                    {
                        iciciobbanktotalrec = iciciobbanktotalrec + item.DebitAmount;
                    }
                }
                foreach (var item in indusbankbookreceiptt)
                {
                    DateTime Receiptdate = DateTime.Parse(item.ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    if (Receiptdate < fdate)
                    {
                        indusobbanktotalrec = indusobbanktotalrec + item.DebitAmount;
                    }
                }


                // Payments mirror receipts: they are rows credited to each account code, with the
                // text PaymentDate parsed the same way, and they are subtracted at the end.
                var fedbankbookpayment = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == "1001-A-002").ToList();
                var icicibankbookpayment = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == "1001-A-003").ToList();
                var indusbankbookpayment = db.PaymentCreditDetails.Where(c => c.CreditToAccountId == "1001-A-004").ToList();
                decimal? fedobbanktotalpay = 0;
                decimal? iciciobbanktotalpay = 0;
                decimal? indusobbanktotalpay = 0;
                foreach (var item in fedbankbookpayment)
                {
                    DateTime paymentdate = DateTime.Parse(item.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    if (paymentdate < fdate)
                    {
                        fedobbanktotalpay = fedobbanktotalpay + item.CreditAmount;
                    }
                }
                foreach (var item in icicibankbookpayment)
                {
                    DateTime paymentdate = DateTime.Parse(item.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    if (paymentdate < fdate)
                    {
                        iciciobbanktotalpay = iciciobbanktotalpay + item.CreditAmount;
                    }
                }
                foreach (var item in indusbankbookpayment)
                {
                    DateTime paymentdate = DateTime.Parse(item.PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    if (paymentdate < fdate)
                    {
                        indusobbanktotalpay = indusobbanktotalpay + item.CreditAmount;
                    }
                }
                //contra

                //fed
                string fedsubheadid = db.SubHeadMasters.Where(c => c.SubHeadCode == "1001-A-002").Select(c => c.ID).FirstOrDefault().ToString();
                // Contra detail rows store the sub-head's ID as text, not the account code; if no
                // sub-head has the code, FirstOrDefault gives the ID's default value, and that
                // text is used as the key.
                var fedcontrapayment = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == fedsubheadid).ToList();
                decimal? fedobbanktotalcon = 0;
                foreach (var item in fedcontrapayment)
                {
                    // ContraEntryDate is already a nullable DateTime, so it needs no parsing; with
                    // a null date the lifted < comparison is false, so undated rows are skipped.
                    DateTime? contradate = item.ContraEntryDate;
                    if (contradate < fdate)
                    {

                        // Money moved out of this account by a contra entry lowers its balance.
                        fedobbanktotalcon = fedobbanktotalcon + item.CreditAmount;
                    }
                }
                // Contra debits to this account bring money in, so they are added at the end.
                var fedcontrarec = db.ContraEntryDebitDetails.Where(c => c.DebitByAccountId == fedsubheadid).ToList();
                decimal? fedobbanktotalconrec = 0;
                foreach (var item in fedcontrarec)
                {
                    DateTime? contradate = item.ContraEntryDate;
                    if (contradate < fdate)
                    {
                        fedobbanktotalconrec = fedobbanktotalconrec + item.DebitAmount;
                    }
                }
                //icici
                string icicisubheadid = db.SubHeadMasters.Where(c => c.SubHeadCode == "1001-A-003").Select(c => c.ID).FirstOrDefault().ToString();
                // Same pair of contra sums as above, keyed by the sub-head with code 1001-A-003.
                var icicicontrapayment = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == icicisubheadid).ToList();
                decimal? iciciobbanktotalcon = 0;
                foreach (var item in icicicontrapayment)
                {
                    DateTime? contradate = item.ContraEntryDate;
                    if (contradate < fdate)
                    {

                        iciciobbanktotalcon = iciciobbanktotalcon + item.CreditAmount;
                    }
                }
                var icicicontrarec = db.ContraEntryDebitDetails.Where(c => c.DebitByAccountId == icicisubheadid).ToList();
                decimal? iciciobbanktotalconrec = 0;
                foreach (var item in icicicontrarec)
                {
                    DateTime? contradate = item.ContraEntryDate;
                    if (contradate < fdate)
                    {
                        iciciobbanktotalconrec = iciciobbanktotalconrec + item.DebitAmount;
                    }
                }

                //indus
                string indussubheadid = db.SubHeadMasters.Where(c => c.SubHeadCode == "1001-A-004").Select(c => c.ID).FirstOrDefault().ToString();
                // Same pair of contra sums again, keyed by the sub-head with code 1001-A-004.
                var induscontrapayment = db.ContraEntryCreditDetails.Where(c => c.CreditToAccountId == indussubheadid).ToList();
                decimal? indusobbanktotalcon = 0;
                foreach (var item in induscontrapayment)
                {
                    DateTime? contradate = item.ContraEntryDate;
                    if (contradate < fdate)
                    {

                        indusobbanktotalcon = indusobbanktotalcon + item.CreditAmount;
                    }
                }
                var induscontrarec = db.ContraEntryDebitDetails.Where(c => c.DebitByAccountId == indussubheadid).ToList();
                decimal? indusobbanktotalconrec = 0;
                foreach (var item in induscontrarec)
                {
                    DateTime? contradate = item.ContraEntryDate;
                    if (contradate < fdate)
                    {
                        indusobbanktotalconrec = indusobbanktotalconrec + item.DebitAmount;
                    }
                }

                // For example, receipts of 1000, payments of 300, contra out of 200 and contra in
                // of 50 give 1000 - 300 - 200 + 50 = 550; if any of the four terms is null, the
                // result is null.
                var fedcalculatedValue = (fedobbanktotalrec - fedobbanktotalpay - fedobbanktotalcon) + fedobbanktotalconrec;
                var icicicalculatedValue = (iciciobbanktotalrec - iciciobbanktotalpay - iciciobbanktotalcon) + iciciobbanktotalconrec;
                var induscalculatedValue = (indusobbanktotalrec - indusobbanktotalpay - indusobbanktotalcon) + indusobbanktotalconrec;

                // The property names here become the keys of the JSON object the caller reads, so
                // renaming them changes the response.
                var calculatedValue = new
                {
                    fedcalculatedValue = fedcalculatedValue,
                    icicicalculatedValue = icicicalculatedValue,
                    induscalculatedValue = induscalculatedValue,
                };

                // Returns HTTP 200 with the three nullable values, one for each account.
                return Ok(calculatedValue);
            }
            catch (Exception e)
            {
                // Exceptions from parsing or from the queries are not handled here; they go on to
                // Web API's error handling.
                throw e;
            }
        }



    }

}
