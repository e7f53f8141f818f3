/*
 * Records receipts as double-entry credit and debit lines, and lets existing opening balances and
 * receipts be edited. PostReceipt turns the posted credit and debit lines into two DataTables and
 * hands them, with payer details and a financial year taken from the receipt date, to the stored
 * procedure Proc_Receipt. PostReceiptpayu first records the transaction id in OnlineDonations so a
 * repeated id is turned away. It then requires the receipt's financial year to equal the latest
 * one in MinorGroupMasters, stores file details per credit line, calls Proc_Receipt, and calls
 * sp_alltransactions once per line. updateob and PutReceipt change rows through the Entity
 * Framework context shared by every action of one controller instance, and the private helpers map
 * an account id string to a SubHeadMasters name or code.
 */
using Application.Dal.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using System.Threading.Tasks;
using System.Data.Entity;
using BILLING.API.Modules.Accounts;
using BILLING.API.Modules.Accounts.Models;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Globalization;

namespace BILLING.API.Modules.Accounts
{
    /// <summary>
    /// Only PostReceipt and PostReceiptpayu carry Route attributes; updateob and PutReceipt have
    /// none. Every action shares the one context field below, so entities tracked by one call stay
    /// in its change tracker until the controller is disposed.
    /// </summary>
    public class ReceiptController : ApiController
    {
        /// <summary>
        /// Created with the controller and released in Dispose(bool). PostReceiptpayu's error path
        /// relies on this context's Local cache still holding the receipt folder rows it added
        /// earlier in the same request.
        /// </summary>
        private CpsEntities db = new CpsEntities();

        /// <summary>
        /// Flat shape for a single receipt line plus payer details and change information; its
        /// amounts are int, while the DataTables built in the post actions type amounts as decimal.
        /// </summary>
        public class recUpdateVM
        {
            public int ReceiptNumber { get; set; }

            public string ReceiptDate { get; set; }

            public string ChequeNumber { get; set; }

            public string DDNumber { get; set; }

            public string Narration { get; set; }

            public string address { get; set; }

            public string areapin { get; set; }

            public string mobnum { get; set; }

            public string pannum { get; set; }

            public string adharnum { get; set; }

            public string name { get; set; }

            public string email { get; set; }

            public int CreditAmount { get; set; }

            /// <summary>
            /// Ename and Ereason sit next to CreatedOn, VoucherType and VoucherNumber, which
            /// describe the voucher being changed.
            /// </summary>
            public string Ename { get; set; }
            public string Ereason { get; set; }
            public DateTime CreatedOn { get; set; }
            public string VoucherType { get; set; }
            public int VoucherNumber { get; set; }

            /// <summary>
            /// ChangedAmt is an int, like CreditAmount, and CredToAccountId is a string like the
            /// account ids in the credit lists.
            /// </summary>
            public int ChangedAmt { get; set; }
            public string CredToAccountId { get; set; }
        }
        /// <summary>
        /// Wraps a single DateTime under the property dates.
        /// </summary>
        public class DatetTimes
        {
            public DateTime dates { get; set; }
        }


        #region Post_Receipt
        /// <summary>
        /// Returns 1 whenever no exception escapes, including when Proc_Receipt is never called
        /// because one of the two lists is empty. ReceiptDate must hold at least three
        /// '-'-separated parts with numeric month and year. A shorter string or non-numeric part
        /// throws before the try block is reached.
        /// </summary>
        [HttpPost]
        [Route("api/Receipt/PostReceipt")]
        public int PostReceipt(CreditDebitList receiptdata)
        {
            String financialyear = "";

            // For "15-03-2024" this gives ["15", "03", "2024"]: day, month, year in that order.
            string[] dateParts = receiptdata.ReceiptDate.Split('-');

            var dt = dateParts[0];
            // Only the month and year are converted; the day part stays a string and takes no part
            // in the year calculation.
            int mn = Convert.ToInt32(dateParts[1]);
            int yr = Convert.ToInt32(dateParts[2]);
            int year = yr;
            int month = mn;
            // The financial year starts in month 4. "10-04-2024" gives "2024-2025", while
            // "15-03-2024" has month 3 < 4 and gives "2023-2024".
            int value = 04;
            if (month >= value)
                financialyear = string.Format("{0}-{1}", year, year + 1);
            else
            { financialyear = string.Format("{0}-{1}", year - 1, year); }

            // The catch only rethrows, so callers see the same exception types as without it.
            try
            {
                // A SqlParameter whose value is null counts as not supplied, so each text field
                // sent to Proc_Receipt is turned into "" first. BranchId gets no such default
                // here.
                if (receiptdata.ChequeNumber == null)
                {
                    receiptdata.ChequeNumber = "";
                }
                if (receiptdata.DDNumber == null)
                {
                    receiptdata.DDNumber = "";
                }
                if (receiptdata.Narration == null)
                {
                    receiptdata.Narration = "";
                }
                if (receiptdata.address == null)
                {
                    receiptdata.address = "";
                }
                if (receiptdata.areapin == null)
                {
                    receiptdata.areapin = "";
                }

                if (receiptdata.mobnum == null)
                {
                    receiptdata.mobnum = "";
                }

                if (receiptdata.pannum == null)
                {
                    receiptdata.pannum = "";
                }

                if (receiptdata.adharnum == null)
                {
                    receiptdata.adharnum = "";
                }

                if (receiptdata.name == null)
                {
                    receiptdata.name = "";
                }

                if (receiptdata.email == null)
                {
                    receiptdata.email = "";
                }
                if (receiptdata.modeofpayment == null)
                {
                    receiptdata.modeofpayment = "";
                }



                // Passing a DataTable through AddWithValue makes a table-valued parameter. Its
                // columns are matched by position, so the column order and types below must line
                // up with what Proc_Receipt expects for @CredList and @DebList.
                DataTable dt1 = new DataTable();
                DataTable dt2 = new DataTable();
                dt1.Columns.AddRange(new DataColumn[8]
            {
                new DataColumn("ReceiptNumber",typeof(int)),
                new DataColumn("CreditToAccountId",typeof(string)),
                new DataColumn("CreditAmount",typeof(decimal)),
                new DataColumn("CreditAccountCurrentBalance",typeof(decimal)),
                new DataColumn("ReceiptDate",typeof(string)),
                new DataColumn("RemittanceDate",typeof(string)),
                new DataColumn("VoucherType",typeof(string)),
                new DataColumn("IndexId",typeof(int)),
            });

                // Each credit line is copied field by field into a new CreditList; the copy
                // carries the same eight values the DataTable columns need.
                List<CreditList> creditLines = new List<CreditList>();
                for (int i = 0; i < receiptdata.CreditList.Count; i++)
                {
                    decimal? GetCreditList = 0;

                    // Runs one SubHeadMasters query per credit line; the returned code is not
                    // copied into the line.
                    string credittosubgroupcode = GetCreditToSubGroupCode(receiptdata.CreditList[i].CreditToAccountId);
                    // Throws FormatException for a line whose ReceiptDate does not parse under
                    // en-IN rules (day before month). A single bad line therefore aborts the whole
                    // post before any database write.
                    DateTime receiptdt = DateTime.Parse(receiptdata.CreditList[i].ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                    creditLines.Add(new CreditList
                    {
                        ReceiptNumber = receiptdata.CreditList[i].ReceiptNumber,
                        CreditToAccountId = receiptdata.CreditList[i].CreditToAccountId,
                        CreditAmount = receiptdata.CreditList[i].CreditAmount,
                        CreditAccountCurrentBalance = receiptdata.CreditList[i].CreditAccountCurrentBalance,
                        ReceiptDate = receiptdata.CreditList[i].ReceiptDate,
                        RemittanceDate = receiptdata.CreditList[i].RemittanceDate,
                        VoucherType = receiptdata.CreditList[i].VoucherType,
                        IndexId = receiptdata.CreditList[i].IndexId,
                    });
                }
                foreach (var _data in creditLines)
                {
                    // Rows.Add is positional, so the argument order must match the column order
                    // declared above.
                    dt1.Rows.Add(_data.ReceiptNumber, _data.CreditToAccountId, _data.CreditAmount, _data.CreditAccountCurrentBalance, _data.ReceiptDate, _data.RemittanceDate, _data.VoucherType, _data.IndexId);
                }


                // The debit table names its account column DebitToAccountId, but it is filled from
                // each line's DebitByAccountId.
                dt2.Columns.AddRange(new DataColumn[8]
            {
                new DataColumn("ReceiptNumber",typeof(int)),
                new DataColumn("DebitToAccountId",typeof(string)),
                new DataColumn("DebitAmount",typeof(decimal)),
                new DataColumn("DebitAccountCurrentBalance",typeof(decimal)),
                new DataColumn("ReceiptDate",typeof(string)),
                new DataColumn("RemittanceDate",typeof(string)),
                new DataColumn("VoucherType",typeof(string)),
                new DataColumn("IndexId",typeof(int)),
            });

                List<DebitList> debitLines = new List<DebitList>();

                for (int i = 0; i < receiptdata.DebitList.Count; i++)
                {
                    decimal? GetCreditList = 0;
                    // As with the credit lines, the code lookup and date parse run per debit line,
                    // and an unparseable ReceiptDate throws before anything is written.
                    string credittosubgroupcode = GetCreditToSubGroupCode(receiptdata.DebitList[i].DebitByAccountId);
                    DateTime receiptdt = DateTime.Parse(receiptdata.DebitList[i].ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));

                    debitLines.Add(new DebitList
                    {
                        ReceiptNumber = receiptdata.DebitList[i].ReceiptNumber,
                        DebitByAccountId = receiptdata.DebitList[i].DebitByAccountId,
                        DebitAmount = receiptdata.DebitList[i].DebitAmount,
                        DebitAccountCurrentBalance = receiptdata.DebitList[i].DebitAccountCurrentBalance,
                        ReceiptDate = receiptdata.DebitList[i].ReceiptDate,
                        RemittanceDate = receiptdata.DebitList[i].RemittanceDate,
                        VoucherType = receiptdata.DebitList[i].VoucherType,
                        IndexId = receiptdata.DebitList[i].IndexId,
                    });
                }
                foreach (var _data1 in debitLines)
                {
                    dt2.Rows.Add(_data1.ReceiptNumber, _data1.DebitByAccountId, _data1.DebitAmount, _data1.DebitAccountCurrentBalance, _data1.ReceiptDate, _data1.RemittanceDate, _data1.VoucherType, _data1.IndexId);
                }

                // Proc_Receipt runs only when both tables have at least one row. Otherwise nothing
                // is written, yet the method still returns 1 below.
                if ((dt1.Rows.Count > 0) && (dt2.Rows.Count > 0))
                {
                    // Reads the "constr" entry from the application configuration; if that entry
                    // is missing, the indexer returns null and this line throws.
                    string constr = ConfigurationManager.ConnectionStrings["constr"].ConnectionString;
                    using (SqlConnection con = new SqlConnection(constr))
                    {
                        // Both line tables and every header field go to the procedure in one call,
                        // so it receives the full receipt at once.
                        using (SqlCommand cmd = new SqlCommand("Proc_Receipt"))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Connection = con;
                            cmd.Parameters.AddWithValue("@CredList", dt1);
                            cmd.Parameters.AddWithValue("@DebList", dt2);
                            cmd.Parameters.AddWithValue("@ChequeNumber", receiptdata.ChequeNumber);
                            cmd.Parameters.AddWithValue("@DDNumber", receiptdata.DDNumber);
                            cmd.Parameters.AddWithValue("@Narration", receiptdata.Narration);
                            cmd.Parameters.AddWithValue("@address", receiptdata.address);
                            cmd.Parameters.AddWithValue("@areapin", receiptdata.areapin);
                            cmd.Parameters.AddWithValue("@mobnum", receiptdata.mobnum);
                            cmd.Parameters.AddWithValue("@pannum", receiptdata.pannum);
                            cmd.Parameters.AddWithValue("@adharnum", receiptdata.adharnum);
                            cmd.Parameters.AddWithValue("@name", receiptdata.name);
                            cmd.Parameters.AddWithValue("@email", receiptdata.email);
                            cmd.Parameters.AddWithValue("@modeofpayment", receiptdata.modeofpayment);
                            cmd.Parameters.AddWithValue("@BranchId", receiptdata.BranchId);
                            // The year string built above, e.g. "2023-2024", is passed as text.
                            cmd.Parameters.AddWithValue("@FinancialYear", financialyear);
                            // Passed as a constant true, as in PostReceiptpayu.
                            cmd.Parameters.AddWithValue("@Flag", true);
                            con.Open();
                            cmd.ExecuteNonQuery();
                            con.Close();
                        }
                    }
                }
                // The value 1 is reached only after all of the above has completed without an
                // exception.
                var m = 1;
                return m;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #endregion

        /// <summary>
        /// Sets OpeningBalance on every tbl_OBCB row whose Id and AccountID both match the posted
        /// values. It answers Ok("1") even when no row matched and nothing changed.
        /// </summary>
        [HttpPost]
        public IHttpActionResult updateob(tbl_OBCB data)

        {
            // Both keys must match; a matching Id with a different AccountID selects nothing, and
            // the loop then does not run.
            var ds = db.tbl_OBCB.Where(c => c.Id == data.Id && c.AccountID == data.AccountID).ToList();

            for (int i = 0; i < ds.Count; i++)
            {
                ds[i].OpeningBalance = data.OpeningBalance;
                db.Entry(ds[i]).State = System.Data.Entity.EntityState.Modified;
                // Saved inside the loop, so each row is committed on its own; a failure on a later
                // row leaves earlier rows already changed.
                db.SaveChanges();
            }


            return Ok("1");
        }
        #region Post_Receipt_payu
        /// <summary>
        /// Returns 1 when the receipt was written and 0 when the transaction id was already
        /// recorded or the receipt's financial year is not the latest one. Any exception after the
        /// transaction id is stored triggers removal of the rows this request added through the
        /// context, then rethrows.
        /// </summary>
        [HttpPost]
        [Route("api/Receipt/PostReceiptpayu")]
        public int PostReceiptpayu(CreditDebitList receiptdata)
        {
            // Holds the stored TransactionId when one matches, otherwise null.
            var items = db.OnlineDonations.Where(c => c.TransactionId == receiptdata.transactionId).Select(c => c.TransactionId).FirstOrDefault();
            int result = 0;

            // A null transactionId compares equal to the null returned when nothing matches, so it
            // always takes the 0 path below.
            if (items != receiptdata.transactionId)
            {
                // The id is saved at once, before any receipt work. Both the year-mismatch branch
                // and the catch remove it again, so only a completed receipt keeps its transaction
                // id.
                var onlineDonation = new OnlineDonation();
                onlineDonation.Id = 0;
                onlineDonation.TransactionId = receiptdata.transactionId;
                db.OnlineDonations.Add(onlineDonation);
                db.SaveChanges();
                String financialyear = "";

                // Same day-month-year split as PostReceipt; fewer than three parts or a
                // non-numeric month or year throws here, after the OnlineDonations row is already
                // saved and outside the try below.
                string[] dateParts = receiptdata.ReceiptDate.Split('-');
                int year1 = 0;
                int year2 = 0;
                string dt = dateParts[0];
                string mn = dateParts[1];
                string yr = dateParts[2];
                int year = Convert.ToInt32(yr);
                int month = Convert.ToInt32(mn);
                // month > 3 is the same April start as PostReceipt. "05-06-2024" gives year2 2024
                // and year1 2025, while "20-01-2025" gives year2 2024 and year1 2025. Both produce
                // "2024-2025".
                if (month > 3)
                {
                    year1 = year + 1;
                    int yr3 = Convert.ToInt32(yr);
                    year2 = yr3;
                }
                else
                {
                    year1 = year;
                    int yre = Convert.ToInt32(yr);
                    year2 = yre - 1;
                }
                string financeyear1 = Convert.ToString(year1);
                string financeyear2 = Convert.ToString(year2);
                // A string plus the char '-' concatenates, so the result has the same "YYYY-YYYY"
                // shape as PostReceipt's year.
                string financeyear = (financeyear2 + '-') + financeyear1;
                // Max over the FinancialYear strings is a text comparison; with "YYYY-YYYY" values
                // that picks the latest year. Receipts dated in any other year are turned away.
                string maxfinancialYear = db.MinorGroupMasters.Max(c => c.FinancialYear);
                if (maxfinancialYear == financeyear)

                {

                    // Work inside this block is undone only for rows saved through the context;
                    // see the catch.
                    try
                    {
                        // Same null-to-"" normalisation as PostReceipt. This action sends no
                        // @modeofpayment, so that field is left as posted.
                        if (receiptdata.ChequeNumber == null)
                        {
                            receiptdata.ChequeNumber = "";
                        }
                        if (receiptdata.DDNumber == null)
                        {
                            receiptdata.DDNumber = "";
                        }
                        if (receiptdata.Narration == null)
                        {
                            receiptdata.Narration = "";
                        }
                        if (receiptdata.address == null)
                        {
                            receiptdata.address = "";
                        }
                        if (receiptdata.areapin == null)
                        {
                            receiptdata.areapin = "";
                        }

                        if (receiptdata.mobnum == null)
                        {
                            receiptdata.mobnum = "";
                        }

                        if (receiptdata.pannum == null)
                        {
                            receiptdata.pannum = "";
                        }

                        if (receiptdata.adharnum == null)
                        {
                            receiptdata.adharnum = "";
                        }

                        if (receiptdata.name == null)
                        {
                            receiptdata.name = "";
                        }

                        if (receiptdata.email == null)
                        {
                            receiptdata.email = "";
                        }



                        DataTable dt1 = new DataTable();
                        DataTable dt2 = new DataTable();
                        dt1.Columns.AddRange(new DataColumn[8]
                    {
                new DataColumn("ReceiptNumber",typeof(int)),
                new DataColumn("CreditToAccountId",typeof(string)),
                new DataColumn("CreditAmount",typeof(decimal)),
                new DataColumn("CreditAccountCurrentBalance",typeof(decimal)),
                new DataColumn("ReceiptDate",typeof(string)),
                new DataColumn("RemittanceDate",typeof(string)),
                new DataColumn("VoucherType",typeof(string)),
                new DataColumn("IndexId",typeof(int)),
                    });


                        List<CreditList> creditLines = new List<CreditList>();
                        for (int i = 0; i < receiptdata.CreditList.Count; i++)
                        {
                            decimal? GetCreditList = 0;

                            // Despite its name, GetCreditToMinorGroupCode reads SubHeadCode from
                            // SubHeadMasters. Like the date parse and the AddDays result, its
                            // value is not copied into the line. The parse still throws on an
                            // unreadable ReceiptDate.
                            string credittominorgroupcode = GetCreditToMinorGroupCode(receiptdata.CreditList[i].CreditToAccountId);
                            DateTime receiptdt = DateTime.Parse(receiptdata.CreditList[i].ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));
                            DateTime receiptdt1 = receiptdt.AddDays(+1);

                            // One folder-detail row per credit line, each with the same
                            // FileBlobLink and FileName. Recieptnumber is the line's receipt
                            // number as text, so three credit lines give three rows.
                            recieptfolderdetail _c = new recieptfolderdetail
                            {
                                FileBlobLink = receiptdata.FileBlobLink,
                                FileName = receiptdata.FileName,
                                Recieptnumber = Convert.ToString(receiptdata.CreditList[i].ReceiptNumber),
                                CreatedOn = DateTime.Now,
                                Id = 0
                            };
                            db.recieptfolderdetails.Add(_c);
                            // Saved per line, so these rows already exist in the database when the
                            // procedure calls below run; the catch deletes them if a later step
                            // fails.
                            db.SaveChanges();
                            creditLines.Add(new CreditList
                            {
                                ReceiptNumber = receiptdata.CreditList[i].ReceiptNumber,
                                CreditToAccountId = receiptdata.CreditList[i].CreditToAccountId,
                                CreditAmount = receiptdata.CreditList[i].CreditAmount,
                                CreditAccountCurrentBalance = receiptdata.CreditList[i].CreditAccountCurrentBalance,
                                ReceiptDate = receiptdata.CreditList[i].ReceiptDate,
                                RemittanceDate = receiptdata.CreditList[i].RemittanceDate,
                                VoucherType = receiptdata.CreditList[i].VoucherType,
                                IndexId = receiptdata.CreditList[i].IndexId,
                            });
                        }
                        foreach (var _data in creditLines)
                        {
                            dt1.Rows.Add(_data.ReceiptNumber, _data.CreditToAccountId, _data.CreditAmount, _data.CreditAccountCurrentBalance, _data.ReceiptDate, _data.RemittanceDate, _data.VoucherType, _data.IndexId);
                        }


                        dt2.Columns.AddRange(new DataColumn[8]
                    {
                new DataColumn("ReceiptNumber",typeof(int)),
                new DataColumn("DebitToAccountId",typeof(string)),
                new DataColumn("DebitAmount",typeof(decimal)),
                new DataColumn("DebitAccountCurrentBalance",typeof(decimal)),
                new DataColumn("ReceiptDate",typeof(string)),
                new DataColumn("RemittanceDate",typeof(string)),
                new DataColumn("VoucherType",typeof(string)),
                new DataColumn("IndexId",typeof(int)),
                    });


                        List<DebitList> debitLines = new List<DebitList>();

                        for (int i = 0; i < receiptdata.DebitList.Count; i++)
                        {
                            decimal? GetCreditList = 0;
                            string credittominorgroupcode = GetCreditToMinorGroupCode(receiptdata.DebitList[i].DebitByAccountId);
                            DateTime receiptdt = DateTime.Parse(receiptdata.DebitList[i].ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));

                            debitLines.Add(new DebitList
                            {
                                ReceiptNumber = receiptdata.DebitList[i].ReceiptNumber,
                                DebitByAccountId = receiptdata.DebitList[i].DebitByAccountId,
                                DebitAmount = receiptdata.DebitList[i].DebitAmount,
                                DebitAccountCurrentBalance = receiptdata.DebitList[i].DebitAccountCurrentBalance,
                                ReceiptDate = receiptdata.DebitList[i].ReceiptDate,
                                RemittanceDate = receiptdata.DebitList[i].RemittanceDate,
                                VoucherType = receiptdata.DebitList[i].VoucherType,
                                IndexId = receiptdata.DebitList[i].IndexId,
                            });
                        }
                        foreach (var _data1 in debitLines)
                        {
                            dt2.Rows.Add(_data1.ReceiptNumber, _data1.DebitByAccountId, _data1.DebitAmount, _data1.DebitAccountCurrentBalance, _data1.ReceiptDate, _data1.RemittanceDate, _data1.VoucherType, _data1.IndexId);
                        }

                        // If either list is empty, Proc_Receipt is skipped, but the
                        // sp_alltransactions loops below still run and result still becomes 1.
                        if ((dt1.Rows.Count > 0) && (dt2.Rows.Count > 0))
                        {
                            string constr = ConfigurationManager.ConnectionStrings["constr"].ConnectionString;
                            using (SqlConnection con = new SqlConnection(constr))
                            {
                                using (SqlCommand cmd = new SqlCommand("Proc_Receipt"))
                                {
                                    cmd.CommandType = CommandType.StoredProcedure;
                                    cmd.Connection = con;
                                    cmd.Parameters.AddWithValue("@CredList", dt1);
                                    cmd.Parameters.AddWithValue("@DebList", dt2);
                                    cmd.Parameters.AddWithValue("@ChequeNumber", receiptdata.ChequeNumber);
                                    cmd.Parameters.AddWithValue("@DDNumber", receiptdata.DDNumber);
                                    cmd.Parameters.AddWithValue("@Narration", receiptdata.Narration);
                                    cmd.Parameters.AddWithValue("@address", receiptdata.address);
                                    cmd.Parameters.AddWithValue("@areapin", receiptdata.areapin);
                                    cmd.Parameters.AddWithValue("@mobnum", receiptdata.mobnum);
                                    cmd.Parameters.AddWithValue("@pannum", receiptdata.pannum);
                                    cmd.Parameters.AddWithValue("@adharnum", receiptdata.adharnum);
                                    cmd.Parameters.AddWithValue("@name", receiptdata.name);
                                    cmd.Parameters.AddWithValue("@email", receiptdata.email);
                                    cmd.Parameters.AddWithValue("@BranchId", receiptdata.BranchId);


                                    // Sends the year already checked against MinorGroupMasters.
                                    cmd.Parameters.AddWithValue("@FinancialYear", financeyear);

                                    cmd.Parameters.AddWithValue("@Flag", true);
                                    con.Open();
                                    cmd.ExecuteNonQuery();
                                    con.Close();
                                }
                            }
                        }


                        // Each debit line gets its own sp_alltransactions call on its own
                        // connection, with no shared transaction. If a later call throws, the
                        // catch cannot undo procedure calls that already completed.
                        for (int i = 0; i < receiptdata.DebitList.Count; i++)
                        {
                            Console.WriteLine('1');
                            String acccode1 = receiptdata.DebitList[i].DebitByAccountId;
                            DateTime receiptdt = DateTime.Parse(receiptdata.DebitList[i].ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));

                            // The id is matched as text against ID.ToString(), in
                            // MinorGroupMasters here rather than SubHeadMasters. If nothing
                            // matches, code and name are both null and reach the procedure as
                            // unsupplied parameters.
                            var AccountCode1 = db.MinorGroupMasters.Where(c => c.ID.ToString() == acccode1).Select(c => c.MinorGroupCode).FirstOrDefault();

                            var AccountName1 = db.MinorGroupMasters.Where(c => c.ID.ToString() == acccode1).Select(c => c.MinorGroup).FirstOrDefault();

                            // add code for transaction

                            var constr1 = ConfigurationManager.ConnectionStrings["constr"].ConnectionString;
                            using (SqlConnection con = new SqlConnection(constr1))
                            {
                                using (SqlCommand cmd = new SqlCommand("sp_alltransactions"))
                                {
                                    cmd.CommandType = CommandType.StoredProcedure;
                                    cmd.Connection = con;
                                    cmd.Parameters.AddWithValue("@VoucherType", receiptdata.DebitList[i].VoucherType);
                                    // The literal "Debit" marks the side; the credit loop below
                                    // sends "Credit".
                                    cmd.Parameters.AddWithValue("@DebitORCredit", "Debit");
                                    cmd.Parameters.AddWithValue("@TransactionNumber", receiptdata.DebitList[i].ReceiptNumber);
                                    cmd.Parameters.AddWithValue("@AccountId", AccountCode1);
                                    cmd.Parameters.AddWithValue("@AccountName", AccountName1);
                                    cmd.Parameters.AddWithValue("@Amount", receiptdata.DebitList[i].DebitAmount);
                                    cmd.Parameters.AddWithValue("@ChequeNumber", receiptdata.ChequeNumber);
                                    cmd.Parameters.AddWithValue("@DDNumber", receiptdata.DDNumber);
                                    cmd.Parameters.AddWithValue("@Narration", receiptdata.Narration);
                                    // A null BranchId defaults to 1 for this procedure, while
                                    // Proc_Receipt above received the raw value.
                                    cmd.Parameters.AddWithValue("@BranchId", receiptdata.BranchId ?? 1);
                                    cmd.Parameters.AddWithValue("@CreatedOn", DateTime.Now);
                                    // TransDate is the line's own date as parsed under en-IN,
                                    // while CreatedOn is the server's current local time.
                                    cmd.Parameters.AddWithValue("@TransDate", receiptdt);
                                    con.Open();
                                    cmd.ExecuteNonQuery();
                                    con.Close();
                                }
                            }

                        }


                        // Mirrors the debit loop for each credit line, using CreditToAccountId and
                        // CreditAmount.
                        for (int j = 0; j < receiptdata.CreditList.Count; j++)
                        {
                            String acccode1 = receiptdata.CreditList[j].CreditToAccountId;
                            DateTime receiptdt = DateTime.Parse(receiptdata.CreditList[j].ReceiptDate, CultureInfo.CreateSpecificCulture("en-IN"));

                            var AccountCode1 = db.MinorGroupMasters.Where(c => c.ID.ToString() == acccode1).Select(c => c.MinorGroupCode).FirstOrDefault();

                            var AccountName1 = db.MinorGroupMasters.Where(c => c.ID.ToString() == acccode1).Select(c => c.MinorGroup).FirstOrDefault();

                            // add code for transaction

                            var constr = ConfigurationManager.ConnectionStrings["constr"].ConnectionString;
                            using (SqlConnection con = new SqlConnection(constr))
                            {
                                using (SqlCommand cmd = new SqlCommand("sp_alltransactions"))
                                {
                                    cmd.CommandType = CommandType.StoredProcedure;
                                    cmd.Connection = con;
                                    cmd.Parameters.AddWithValue("@VoucherType", receiptdata.CreditList[j].VoucherType);
                                    cmd.Parameters.AddWithValue("@DebitORCredit", "Credit");
                                    cmd.Parameters.AddWithValue("@TransactionNumber", receiptdata.CreditList[j].ReceiptNumber);
                                    cmd.Parameters.AddWithValue("@AccountId", AccountCode1);
                                    cmd.Parameters.AddWithValue("@AccountName", AccountName1);
                                    cmd.Parameters.AddWithValue("@Amount", receiptdata.CreditList[j].CreditAmount);
                                    cmd.Parameters.AddWithValue("@ChequeNumber", receiptdata.ChequeNumber);
                                    cmd.Parameters.AddWithValue("@DDNumber", receiptdata.DDNumber);
                                    cmd.Parameters.AddWithValue("@Narration", receiptdata.Narration);
                                    cmd.Parameters.AddWithValue("@BranchId", receiptdata.BranchId ?? 1);
                                    cmd.Parameters.AddWithValue("@CreatedOn", DateTime.Now);
                                    cmd.Parameters.AddWithValue("@TransDate", receiptdt);
                                    con.Open();
                                    cmd.ExecuteNonQuery();
                                    con.Close();
                                }
                            }
                        }

                        // Set only after Proc_Receipt and every per-line call have returned.
                        result = 1;

                    }
                    catch (Exception ex)
                    {
                        // Local lists every recieptfolderdetail this context tracks. Rows added
                        // earlier in this request were already saved, so removing them marks them
                        // Deleted and the SaveChanges below deletes them together with the
                        // OnlineDonations row.
                        db.recieptfolderdetails.RemoveRange(db.recieptfolderdetails.Local.ToList());
                        db.OnlineDonations.Remove(onlineDonation);
                        db.SaveChanges();
                        throw ex;
                    }

                }
                else
                {
                    // Removing the row lets the same transaction id be posted again later.
                    db.OnlineDonations.Remove(onlineDonation);
                    db.SaveChanges();
                    result = 0;
                }

            }
            else
            {
                // The transaction id is already recorded, so nothing is written.
                result = 0;
            }

            return result;

        }
        #endregion

        // GET account name
        private string GetCreditToAccountName(string creditToAccountId)
        {
            var subgroupId = creditToAccountId;
            // Matches by comparing ID.ToString() with the string, so "12" finds ID 12 but "012" or
            // " 12" finds nothing, and the result is then null.
            var subgroupName = db.SubHeadMasters.Where(c => c.ID.ToString() == subgroupId).Select(c => c.SubHead).FirstOrDefault();
            return subgroupName;
        }

        // GET account code
        private string GetCreditToAccountCode(string creditToAccountId)
        {
            var subgroupId = creditToAccountId;
            // Same text match as above, returning SubHeadCode instead of the SubHead name.
            var subgroupName = db.SubHeadMasters.Where(c => c.ID.ToString() == subgroupId).Select(c => c.SubHeadCode).FirstOrDefault();
            return subgroupName;
        }

        // get from debit by account name
        private string GetDebitByAccountName(string debitByAccountId)
        {
            var subgroupId = debitByAccountId;
            // Same query as GetCreditToAccountName, returning the SubHead name for the debit side.
            var subgroupName = db.SubHeadMasters.Where(c => c.ID.ToString() == subgroupId).Select(c => c.SubHead).FirstOrDefault();
            return subgroupName;
        }

        // get from debit by account code
        private string GetDebitByAccountCode(string debitByAccountId)
        {
            var subgroupId = debitByAccountId;
            // Same query as GetCreditToAccountCode, returning SubHeadCode for the debit side.
            var subgroupName = db.SubHeadMasters.Where(c => c.ID.ToString() == subgroupId).Select(c => c.SubHeadCode).FirstOrDefault();
            return subgroupName;
        }

        #region updatereceipt

        /// <summary>
        /// Edits one stored receipt: the credit-detail and debit-detail rows found by the first
        /// credit line's receipt number. The edit uses only the first line of each list. Both rows
        /// are saved by a single SaveChangesAsync, so if either is missing the action answers
        /// NotFound and saves nothing.
        /// </summary>
        [HttpPost]

        public async Task<IHttpActionResult> PutReceipt(CreditDebitList data1)

        {
            try
            {
                // An empty CreditList makes this index throw. The debit row below is also found by
                // this credit-side receipt number.
                var recnum = data1.CreditList[0].ReceiptNumber;
                var data = db.ReceiptCreditDetails.Where(c =>

               c.ReceiptNumber == recnum).FirstOrDefault();
                // Returning here happens before any change is made or saved.
                if (data == null)
                {
                    return NotFound();
                }

                // The header's ReceiptDate string is stored as given, without the parsing the post
                // actions do.
                data.ReceiptDate = data1.ReceiptDate;
                data.name = data1.name;
                data.mobnum = data1.mobnum;
                data.Narration = data1.Narration;
                data.pannum = data1.pannum;
                data.address = data1.address;
                data.adharnum = data1.adharnum;
                data.areapin = data1.areapin;
                data.ChequeNumber = data1.ChequeNumber;
                data.CreditAmount = data1.CreditList[0].CreditAmount;
                // Name and id are both resolved through SubHeadMasters. For an incoming id "12",
                // the name is the SubHead and the stored CreditToAccountId is the SubHeadCode of
                // the row with ID 12, not the "12" itself.
                data.CreditToAccountName = GetDebitToMinorGroupName(data1.CreditList[0].CreditToAccountId);
                data.CreditToAccountId = GetCreditToMinorGroupCode(data1.CreditList[0].CreditToAccountId);
                // Marking the entity Modified makes Entity Framework write every mapped column of
                // the row, not just the ones assigned above.
                await Task.Run(
                       () => db.Entry(data).State = System.Data.Entity.EntityState.Modified);



                var data2 = db.ReceiptDebitDetails.Where(c =>

               c.ReceiptNumber == recnum).FirstOrDefault();
                // Returning here leaves the credit row changed only in the change tracker; it is
                // never saved, because SaveChangesAsync is reached only after this check.
                if (data2 == null)
                {
                    return NotFound();
                }

                data2.ReceiptDate = data1.ReceiptDate;
                data2.name = data1.name;
                data2.mobnum = data1.mobnum;
                data2.Narration = data1.Narration;
                data2.pannum = data1.pannum;
                data2.address = data1.address;
                data2.adharnum = data1.adharnum;
                data2.areapin = data1.areapin;
                data2.ChequeNumber = data1.ChequeNumber;
                data2.DebitAmount = data1.DebitList[0].DebitAmount;
                // Same lookups as on the credit side: SubHead for the name, SubHeadCode for the
                // stored account id.
                data2.DebitByAccountName = GetDebitToMinorGroupName(data1.DebitList[0].DebitByAccountId);
                data2.DebitByAccountId = GetCreditToMinorGroupCode(data1.DebitList[0].DebitByAccountId);
                await Task.Run(
                       () => db.Entry(data2).State = System.Data.Entity.EntityState.Modified);
                // Saves both rows together, so both updates are committed or neither is.
                await db.SaveChangesAsync();

                return Ok("success");

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {

            }
        }

        #endregion

        /// <summary>
        /// Despite its name, returns SubHeadCode from SubHeadMasters for the account id, or null
        /// when no ID matches as text.
        /// </summary>
        private string GetCreditToMinorGroupCode(string accountId)
        {
            var subgroupId = accountId;
            var subgroupName = db.SubHeadMasters.Where(c => c.ID.ToString() == subgroupId).Select(c => c.SubHeadCode).FirstOrDefault();
            return subgroupName;
        }
        /// <summary>
        /// Same query and result as GetCreditToMinorGroupCode; PostReceipt uses this one and
        /// PostReceiptpayu the other.
        /// </summary>
        private string GetCreditToSubGroupCode(string accountId)
        {
            var subgroupId = accountId;
            var subgroupName = db.SubHeadMasters.Where(c => c.ID.ToString() == subgroupId).Select(c => c.SubHeadCode).FirstOrDefault();
            return subgroupName;
        }
        /// <summary>
        /// Returns the SubHead name from SubHeadMasters; PutReceipt uses it for both the credit and
        /// debit account names.
        /// </summary>
        private string GetDebitToMinorGroupName(string accountId)
        {
            var subgroupId = accountId;
            var subgroupName = db.SubHeadMasters.Where(c => c.ID.ToString() == subgroupId).Select(c => c.SubHead).FirstOrDefault();
            return subgroupName;
        }

        /// <summary>
        /// Despite its name, returns SubHeadCode rather than a name.
        /// </summary>
        private string GetDebitToSubGroupName(string debitByAccountId)
        {
            var subgroupId = debitByAccountId;
            var subgroupName = db.SubHeadMasters.Where(c => c.ID.ToString() == subgroupId).Select(c => c.SubHeadCode).FirstOrDefault();
            return subgroupName;
        }

        /// <summary>
        /// Releases the shared context when the controller is disposed; entities still tracked but
        /// unsaved, as after a NotFound in PutReceipt, are dropped with it.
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
