/*
 * Records and edits payment vouchers made of credit and debit lines, exposed as Web API actions.
 * PostPaymentData works out a financial-year label from the payment date and replaces missing text
 * fields with empty strings. It then copies the credit and debit lines into two DataTables and
 * sends them, with the header fields, to the stored procedure Proc_Payment over ADO.NET.
 * PutPayment uses the Entity Framework context held in db instead: it resolves the financial year
 * from an id, loads the stored credit and debit detail rows, overwrites them from the first line
 * of each list and saves both together. Private helpers map a SubHeadMasters ID to its code or
 * name through the same context, which lives as long as the controller and is released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.Http;
using Application.Dal.DataModel;
using Newtonsoft.Json;
using BILLING.API.Modules.Accounts.Models;
using System.Threading.Tasks;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;

namespace BILLING.API.Modules.Accounts
{
    public class PaymentController : ApiController
    {
        /// <summary>
        /// Shared by PutPayment and the SubHeadMasters lookup helpers. PostPaymentData reaches it
        /// only through GetCreditToSubGroupCode. One context is created per controller instance and
        /// disposed with it.
        /// </summary>
        private readonly CpsEntities db = new CpsEntities();

        /// <summary>
        /// Returns 1 whenever it ends without an exception, including when either line list is
        /// empty and nothing is written.
        /// </summary>
        [HttpPost]
        public int PostPaymentData(PaymentCreditDebitList paymentdata)
        {
            String str = "";
            // PaymentDate must be day-month-year separated by hyphens. Fewer than three parts
            // throws IndexOutOfRangeException, and a non-numeric month or year throws
            // FormatException, before the try block is entered.
            string[] dateParts = paymentdata.PaymentDate.Split('-');
            String day = dateParts[0];
            int month = Convert.ToInt32(dateParts[1]);
            int year = Convert.ToInt32(dateParts[2]);
            // The financial-year label starts at month 4. For example, month 3 of 2024 gives
            // "2023-2024", while month 4 of 2024 gives "2024-2025".
            int yr = year, mnth = month; int Months_In_FY = 4;
            if (mnth < Months_In_FY)
            {
                str = string.Format("{0}-{1}", (yr - 1), (yr));
            }
            else
            {
                str = string.Format("{0}-{1}", (yr), (yr + 1));
            }
            try
            {


                // Every optional text field is turned from null into an empty string. AddWithValue
                // with a null value leaves the parameter unsent, and the procedure would then
                // report it as missing.
                if (paymentdata.ChequeNumber == null)
                {
                    paymentdata.ChequeNumber = "";
                }
                if (paymentdata.DDNumber == null)
                {
                    paymentdata.DDNumber = "";
                }
                if (paymentdata.Narration == null)
                {
                    paymentdata.Narration = "";
                }
                if (paymentdata.address == null)
                {
                    paymentdata.address = "";
                }
                if (paymentdata.areapin == null)
                {
                    paymentdata.areapin = "";
                }
                if (paymentdata.mobnum == null)
                {
                    paymentdata.mobnum = "";
                }
                if (paymentdata.pannum == null)
                {
                    paymentdata.pannum = "";
                }
                if (paymentdata.adharnum == null)
                {
                    paymentdata.adharnum = "";
                }
                if (paymentdata.name == null)
                {
                    paymentdata.name = "";
                }
                if (paymentdata.email == null)
                {
                    paymentdata.email = "";
                }
                if (paymentdata.deductionamount == null)
                {
                    paymentdata.deductionamount = "";
                }

                if (paymentdata.modeofpayment == null)
                {
                    paymentdata.modeofpayment = "";
                }
                if (paymentdata.vouchernumber == null)
                {
                    paymentdata.vouchernumber = "";
                }
                if (paymentdata.voucherdate == null)
                {
                    paymentdata.voucherdate = "";
                }


                // These tables are sent as table-valued parameters, which are matched by column
                // position, so the column order and types here define the row shape the procedure
                // receives.
                DataTable PCredlist = new DataTable();
                DataTable PDeblist = new DataTable();
                PCredlist.Columns.AddRange(new DataColumn[]
                {
                    new DataColumn("PaymentNumber", typeof(int)),
                    new DataColumn("CreditToAccountId", typeof(string)),
                    new DataColumn("CreditAmount", typeof(decimal)),
                     new DataColumn("CreditAccountCurrentBalance", typeof(decimal)),
                     new DataColumn("PaymentDate", typeof(string)),
                    new DataColumn("RemittanceDate", typeof(string)),
                    new DataColumn("VoucherType", typeof(string)),
                    new DataColumn("IndexId", typeof(int))


                });
                // A null PaymentCreditList throws NullReferenceException here. An empty list adds
                // no rows, and the procedure is skipped further down.
                List<PaymentCreditList> creditLines = new List<PaymentCreditList>();
                for (int i = 0; i < paymentdata.PaymentCreditList.Count; i++)
                {

                    creditLines.Add(new BILLING.API.Modules.Accounts.Models.PaymentCreditList
                    {
                        PaymentNumber = paymentdata.PaymentCreditList[i].PaymentNumber,
                        CreditToAccountId = paymentdata.PaymentCreditList[i].CreditToAccountId,
                        CreditAmount = paymentdata.PaymentCreditList[i].CreditAmount,
                        CreditAccountCurrentBalance = paymentdata.PaymentCreditList[i].CreditAccountCurrentBalance,
                        PaymentDate = paymentdata.PaymentCreditList[i].PaymentDate,
                        RemittanceDate = paymentdata.PaymentCreditList[i].RemittanceDate,
                        VoucherType = paymentdata.PaymentCreditList[i].VoucherType,
                        IndexId = paymentdata.PaymentCreditList[i].IndexId
                    });
                }
                foreach (var item in creditLines)
                {
                    // Values are given in the same order as the columns. Rows.Add converts each
                    // value to its column type, so a value that cannot convert, such as a
                    // non-numeric IndexId, throws at this point.
                    PCredlist.Rows.Add(new object[] { item.PaymentNumber, item.CreditToAccountId, item.CreditAmount, item.CreditAccountCurrentBalance, item.PaymentDate, item.RemittanceDate, item.VoucherType, item.IndexId });
                }


                PDeblist.Columns.AddRange(new DataColumn[]

               {
                    new DataColumn("PaymentNumber", typeof(int)),
                    new DataColumn("DebitToAccountId", typeof(string)),
                    new DataColumn("DebitAmount", typeof(decimal)),
                     new DataColumn("DebitAccountCurrentBalance", typeof(decimal)),
                     new DataColumn("PaymentDate", typeof(string)),
                    new DataColumn("RemittanceDate", typeof(string)),
                    new DataColumn("VoucherType", typeof(string)),
                    new DataColumn("IndexId", typeof(int))
               });
                List<PaymentDebitList> debitLines = new List<PaymentDebitList>();
                for (int i = 0; i < paymentdata.PaymentDebitList.Count; i++)
                {
                    string seriescode = "";
                    // Each debit line costs one SubHeadMasters query through the context.
                    seriescode = GetCreditToSubGroupCode(paymentdata.PaymentDebitList[i].DebitByAccountId);
                  
                    // A debit-line date that en-IN parsing rejects throws FormatException here,
                    // which stops the post before any database write.
                    DateTime PymtDate = DateTime.Parse(paymentdata.PaymentDebitList[i].PaymentDate, CultureInfo.CreateSpecificCulture("en-IN"));

                    debitLines.Add(new BILLING.API.Modules.Accounts.Models.PaymentDebitList
                    {
                        PaymentNumber = paymentdata.PaymentDebitList[i].PaymentNumber,
                        DebitByAccountId = paymentdata.PaymentDebitList[i].DebitByAccountId,
                        DebitAmount = paymentdata.PaymentDebitList[i].DebitAmount,
                        DebitAccountCurrentBalance = paymentdata.PaymentDebitList[i].DebitAccountCurrentBalance,
                        PaymentDate = paymentdata.PaymentDebitList[i].PaymentDate,
                        RemittanceDate = paymentdata.PaymentDebitList[i].RemittanceDate,
                        VoucherType = paymentdata.PaymentDebitList[i].VoucherType,
                        IndexId = paymentdata.PaymentDebitList[i].IndexId
                    });
                }
                // Debit rows follow the same column order as PDeblist, with DebitToAccountId
                // filled from DebitByAccountId.
                foreach (var item in debitLines)
                {
                    PDeblist.Rows.Add(new object[] {
                            item.PaymentNumber,
                            item.DebitByAccountId,
                           item.DebitAmount,
                            item.DebitAccountCurrentBalance,
                             item.PaymentDate,
                             item.RemittanceDate,
                             item.VoucherType,
                              item.IndexId, });
                }
                // The procedure runs only when both sides have at least one line. Otherwise
                // nothing is stored, yet the method still returns 1.
                if (PCredlist.Rows.Count > 0 && PDeblist.Rows.Count > 0)
                {
                    // A missing "constr" entry makes the indexer return null, and reading
                    // ConnectionString then throws NullReferenceException. The using blocks close
                    // the connection even when the command fails.
                    string strconnection = ConfigurationManager.ConnectionStrings["constr"].ConnectionString;
                    using (SqlConnection sqlcon = new SqlConnection(strconnection))
                    {
                        using (SqlCommand sqlcom = new SqlCommand("Proc_Payment"))
                        {
                            sqlcom.CommandType = CommandType.StoredProcedure;
                            sqlcom.Connection = sqlcon;
                            // SqlClient sends a DataTable value as a structured (table-valued)
                            // parameter, so both line lists travel in this single call.
                            sqlcom.Parameters.AddWithValue("@PCredList", PCredlist);
                            sqlcom.Parameters.AddWithValue("@PDebList", PDeblist);
                            sqlcom.Parameters.AddWithValue("@ChequeNumber", paymentdata.ChequeNumber);
                            sqlcom.Parameters.AddWithValue("@DDNumber", paymentdata.DDNumber);
                            sqlcom.Parameters.AddWithValue("@Narration", paymentdata.Narration);
                            sqlcom.Parameters.AddWithValue("@address", paymentdata.address);
                            sqlcom.Parameters.AddWithValue("@areapin", paymentdata.areapin);
                            sqlcom.Parameters.AddWithValue("@mobnum", paymentdata.mobnum);
                            sqlcom.Parameters.AddWithValue("@pannum", paymentdata.pannum);
                            sqlcom.Parameters.AddWithValue("@adharnum", paymentdata.adharnum);
                            sqlcom.Parameters.AddWithValue("@name", paymentdata.name);
                            sqlcom.Parameters.AddWithValue("@email", paymentdata.email);
                            sqlcom.Parameters.AddWithValue("@deductionamount", paymentdata.deductionamount);
                            sqlcom.Parameters.AddWithValue("@modeofpayment", paymentdata.modeofpayment);
                            sqlcom.Parameters.AddWithValue("@vouchernumber", paymentdata.vouchernumber);
                            sqlcom.Parameters.AddWithValue("@voucherdate", paymentdata.voucherdate);
                            sqlcom.Parameters.AddWithValue("@BranchId", paymentdata.BranchId);
                            // str is the year label computed from the header PaymentDate, not from
                            // the dates on the individual lines.
                            sqlcom.Parameters.AddWithValue("@FinancialYear", str);
                            sqlcom.Parameters.AddWithValue("@Flag", true);
                            sqlcon.Open();
                            // The whole voucher, header and all lines, is written by this one
                            // procedure call.
                            sqlcom.ExecuteNonQuery();
                            sqlcon.Close();
                        }
                    }
                }
                return 1;
            }
            catch (Exception ex)
            {
                // Any failure leaves the method as an exception, so a caller never receives 1 for
                // a failed post.
                throw ex;
            }
        }

        /// <summary>
        /// Like the other lookup helpers, this compares the text form of ID with the given string,
        /// so "7" matches ID 7 but " 7" or "07" does not. It returns null when no row matches.
        /// </summary>
        private String GetCreditToAccountName(String creditToAccountId)
        {

            string id = creditToAccountId;
            string result = db.SubHeadMasters.Where(c => c.ID.ToString() == id).Select(c => c.SubHead).FirstOrDefault();

            return result;
        }


        private String GetCreditToAccountCode(String creditToAccountId)
        {

            string id = creditToAccountId;
            string result = db.SubHeadMasters.Where(c => c.ID.ToString() == id).Select(c => c.SubHeadCode).FirstOrDefault();

            return result;
        }

        private String GetDebitByAccountName(String debitByAccountId)
        {

            string id = debitByAccountId;
            string result = db.SubHeadMasters.Where(c => c.ID.ToString() == id).Select(c => c.SubHead).FirstOrDefault();

            return result;
        }

        private String GetDebitByAccountCode(String debitByAccountId)
        {

            string id = debitByAccountId;
            string result = db.SubHeadMasters.Where(c => c.ID.ToString() == id).Select(c => c.SubHeadCode).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// A flat shape for one payment: header fields, a single pair of account ids and int
        /// amounts. Its deductionamount is an int, whereas PostPaymentData treats the posted
        /// deductionamount as a string.
        /// </summary>
        public class payUpdateVM
        {
            public int PaymentNumber { get; set; }
            public string PaymentDate { get; set; }
            public string Financialyear { get; set; }
            public string ChequeNumber { get; set; }
            public string DDNumber { get; set; }
            public string Narration { get; set; }

            public string BranchId { get; set; }
            public int DebitAmount { get; set; }

            public string address { get; set; }
            public string areapin { get; set; }
            public string mobnum { get; set; }
            public string pannum { get; set; }
            public string adharnum { get; set; }
            public string name { get; set; }
            public string email { get; set; }
            public int deductionamount { get; set; }
            public string Ename { get; set; }
            public string Ereason { get; set; }
            public DateTime CreatedOn { get; set; }

            public string VoucherType { get; set; }
            public int VoucherNumber { get; set; }
            public int ChangedAmt { get; set; }


            public string CredToAccountId { get; set; }
            public string DebitByAccountId { get; set; }
        }
       
        /// <summary>
        /// Only element 0 of PaymentCreditList and PaymentDebitList is read. An empty list throws
        /// ArgumentOutOfRangeException, and later lines are ignored.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> PutPayment(PaymentCreditDebitList data1)
        {
            try
            {
                var paynum = data1.PaymentCreditList[0].PaymentNumber;
                // Financialyear arrives as the numeric id of a FinancialYearMasters row, not as
                // the year label. A non-numeric value throws FormatException.
                var fyid = Convert.ToInt32(data1.Financialyear);
                // For an unknown id, fy is null, and the detail lookups below are then filtered by
                // that null.
                var fy = db.FinancialYearMasters.Where(c => c.Id == fyid).Select(c => c.FinancialYear).FirstOrDefault();
                PaymentCreditDetail data = db.PaymentCreditDetails.Where(c => c.PaymentNumber == paynum && c.Fy == fy).FirstOrDefault();
                if (data == null)
                {
                    // Returns before any field is changed, so a voucher that is not found leaves
                    // the context untouched.
                    return NotFound();
                }
                data.address = data1.address;
                data.adharnum = data1.adharnum;
                data.areapin = data1.areapin;
                data.ChequeNumber = data1.ChequeNumber;
                data.CreditAmount = data1.PaymentCreditList[0].CreditAmount;
                data.DDNumber = data1.DDNumber;
                data.email = data1.email;
                data.mobnum = data1.mobnum;
                data.name = data1.name;
                data.Narration = data1.Narration;
                data.pannum = data1.pannum;
                data.PaymentDate = data1.PaymentDate;
                data.vouchernumber = data1.vouchernumber;
                data.Fy = fy;
                // The stored account id becomes the account's SubHeadCode rather than the incoming
                // ID. An ID with no SubHeadMasters row stores null for both the code and the name.
                data.CreditToAccountId = GetCreditToMinorGroupCode(data1.PaymentCreditList[0].CreditToAccountId);
                data.CreditToAccountName = GetDebitToMinorGroupName(data1.PaymentCreditList[0].CreditToAccountId);
                // Marking the entry Modified makes the save update every mapped column of this
                // row, not only the fields assigned above.
                await Task.Run(() => db.Entry(data).State = EntityState.Modified);



                PaymentDebitDetail data2 = db.PaymentDebitDetails.Where(c => c.PaymentNumber == paynum && c.Fy == fy).FirstOrDefault();
                // If the debit row is missing, this returns before SaveChangesAsync, so the credit
                // changes marked above are not written either.
                if (data2 == null)
                {
                    return NotFound();
                }
                data2.address = data1.address;
                data2.adharnum = data1.adharnum;
                data2.areapin = data1.areapin;
                data2.ChequeNumber = data1.ChequeNumber;
                data2.DebitAmount = data1.PaymentDebitList[0].DebitAmount;
                data2.DDNumber = data1.DDNumber;
                data2.email = data1.email;
                data2.mobnum = data1.mobnum;
                data2.name = data1.name;
                data2.Narration = data1.Narration;
                data2.pannum = data1.pannum;
                data2.PaymentDate = data1.PaymentDate;
                data2.vouchernumber = data1.vouchernumber;
                data2.Fy = fy;
                // The debit side uses the same code and name helpers as the credit side, so both
                // ids are stored as SubHeadCode values.
                data2.DebitByAccountId = GetCreditToMinorGroupCode(data1.PaymentDebitList[0].DebitByAccountId);
                data2.DebitByAccountName = GetDebitToMinorGroupName(data1.PaymentDebitList[0].DebitByAccountId);
                await Task.Run(() => db.Entry(data2).State = EntityState.Modified);
                // One SaveChangesAsync call writes both rows. Entity Framework wraps the call in a
                // transaction, so both rows are updated or neither is.
                await db.SaveChangesAsync();



                return Ok("success");
            }
            catch (Exception e) { throw e; }
            finally { }
        }

        /// <summary>
        /// Called by PutPayment for both the credit and debit account codes.
        /// </summary>
        private String GetCreditToMinorGroupCode(String accountId)
        {

            string id = accountId;
            string result = db.SubHeadMasters.Where(c => c.ID.ToString() == id).Select(c => c.SubHeadCode).FirstOrDefault();

            return result;
        }
        /// <summary>
        /// Called once per debit line by PostPaymentData. It returns the same SubHeadCode lookup as
        /// GetCreditToMinorGroupCode.
        /// </summary>
        private String GetCreditToSubGroupCode(String accountId)
        {

            string id = accountId;
            string result = db.SubHeadMasters.Where(c => c.ID.ToString() == id).Select(c => c.SubHeadCode).FirstOrDefault();

            return result;
        }
        /// <summary>
        /// Returns the SubHead name. PutPayment uses it for both the credit and the debit account
        /// names.
        /// </summary>
        private String GetDebitToMinorGroupName(String accountId)
        {

            string id = accountId;
            string result = db.SubHeadMasters.Where(c => c.ID.ToString() == id).Select(c => c.SubHead).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// Web API disposes the controller after the request, and this releases the context that
        /// was created with it.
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
