/*
 * Provides Web API actions that record and edit journal and contra vouchers. For posting, the
 * incoming credit and debit lines are copied into two DataTables, and the stored procedure
 * Proc_JournalEntry or Proc_ContraEntry receives them together with narration and branch over a
 * connection built from the "constr" connection string. Editing a contra voucher works
 * differently: it goes through the Entity Framework context in the db field, updates the matching
 * credit and debit detail rows, and then appends an audit row to tbl_RecPayEditDetails. Account
 * names for those edits are read from SubHeadMasters by private lookup helpers. Web API creates a
 * controller for each request by default, so the db context lives for one request and is released
 * in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http.Headers;
using System.Web.Http;

using System.Data.SqlClient;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;
using BILLING.API.Modules.Accounts.Models;
using Application.Dal.DataModel;

namespace BILLING.API.Modules.Accounts
{
    public class JournalEntryController : ApiController
    {
        /// <summary>
        /// Stores a journal voucher with a single stored-procedure call. It returns 200 OK whether
        /// or not anything was written: when there are no credit lines, when there are no debit
        /// lines, and on success alike. Database errors surface as exceptions instead of as an
        /// error result.
        /// </summary>
        [Route("api/JournalEntry/PostJournalEntryData/")]
        public IHttpActionResult PostJournalEntryData(JournalEntryCreditDebitList journalentrydata)
        {
            // This guard comes first because the financial year below is read from the first
            // credit line, and indexing [0] on an empty list would throw.
            if (journalentrydata.JournalEntryCreditList.Count == 0)
            {
                return Ok();
            }
            // The date string is split on '-' and read as year, month, day in that order. Fewer
            // than three parts throws IndexOutOfRangeException, and a non-numeric year or month
            // makes Convert.ToInt32 throw FormatException.
            string[] Dtsplit = (journalentrydata.JournalEntryCreditList[0].JournalEntryDate).Split('-');
            string d = Dtsplit[2];
            int mm = Convert.ToInt32(Dtsplit[1]);
            int yy = Convert.ToInt32(Dtsplit[0]);
            int startYear = yy;
            int endYear = yy;
            string CurrentFiancialYear = "";
            // The financial year starts in April. For example, 2023-05-10 gives mm 5 >= 4 and so
            // "2023-2024", while 2024-02-15 gives mm 2 < 4 and also "2023-2024".
            int startmonth = 4;
            if (mm >= startmonth)
            {
                CurrentFiancialYear = string.Format("{0}-{1}", startYear, endYear + 1);
            }
            else
            {
                CurrentFiancialYear = string.Format("{0}-{1}", startYear - 1, endYear);
            }
            // Narration is sent as a procedure parameter, and a parameter whose value is null
            // counts as not supplied. A missing narration therefore becomes an empty string.
            if (journalentrydata.Narration == null)
            {
                journalentrydata.Narration = "";
            }

            DataTable JDataTableJCred = new DataTable();
            DataTable JDataTableJDeb = new DataTable();

            //New Table Add For Journal
            JDataTableJCred.Columns.AddRange(new DataColumn[8] { 
                   new DataColumn("JournalEntryNumber", typeof(int)),
                   new DataColumn("CreditToAccountId", typeof(string)),
                   new DataColumn("CreditAmount",typeof(decimal)),
                   new DataColumn("CreditAccountCurrentBalance",typeof(decimal)),
                   new DataColumn("JournalEntryDate",typeof(string)),
                   new DataColumn("RemittanceDate",typeof(string)),
                   new DataColumn("VoucherType",typeof(string)),
                   new DataColumn("IndexId", typeof(int))});

            // Each credit line is copied field by field into a new object before it is turned into
            // a table row.
            List<JournalEntryCreditList> JDataJCred = new List<JournalEntryCreditList>();
            for (int i = 0; i < journalentrydata.JournalEntryCreditList.Count; i++)
            {
                JDataJCred.Add(new JournalEntryCreditList()
                {
                    JournalEntryNumber = journalentrydata.JournalEntryCreditList[i].JournalEntryNumber,
                    CreditToAccountId = journalentrydata.JournalEntryCreditList[i].CreditToAccountId,
                    CreditAmount = journalentrydata.JournalEntryCreditList[i].CreditAmount,
                    CreditAccountCurrentBalance = journalentrydata.JournalEntryCreditList[i].CreditAccountCurrentBalance,
                    JournalEntryDate = journalentrydata.JournalEntryCreditList[i].JournalEntryDate,
                    RemittanceDate = journalentrydata.JournalEntryCreditList[i].RemittanceDate,
                    VoucherType = journalentrydata.JournalEntryCreditList[i].VoucherType,
                    IndexId = journalentrydata.JournalEntryCreditList[i].IndexId
                });
            }

            foreach (var b in JDataJCred)
            {
                JDataTableJCred.Rows.Add(b.JournalEntryNumber, b.CreditToAccountId, b.CreditAmount, b.CreditAccountCurrentBalance, b.JournalEntryDate, b.RemittanceDate, b.VoucherType, b.IndexId);
            }

            // The debit table mirrors the credit table. Its account column is named
            // DebitToAccountId, but its value comes from each line's DebitByAccountId.
            JDataTableJDeb.Columns.AddRange(new DataColumn[8] { 
                   new DataColumn("JournalEntryNumber", typeof(int)),
                   new DataColumn("DebitToAccountId", typeof(string)),
                   new DataColumn("DebitAmount",typeof(decimal)),
                   new DataColumn("DebitAccountCurrentBalance",typeof(decimal)),
                   new DataColumn("JournalEntryDate",typeof(string)),
                   new DataColumn("RemittanceDate",typeof(string)),
                   new DataColumn("VoucherType",typeof(string)),
                   new DataColumn("IndexId", typeof(int))});

            List<JournalEntryDebitList> JDataJDeb = new List<JournalEntryDebitList>();
            for (int i = 0; i < journalentrydata.JournalEntryDebitList.Count; i++)
            {
                JDataJDeb.Add(new JournalEntryDebitList()
                {
                    JournalEntryNumber = journalentrydata.JournalEntryDebitList[i].JournalEntryNumber,
                    DebitByAccountId = journalentrydata.JournalEntryDebitList[i].DebitByAccountId,
                    DebitAmount = journalentrydata.JournalEntryDebitList[i].DebitAmount,
                    DebitAccountCurrentBalance = journalentrydata.JournalEntryDebitList[i].DebitAccountCurrentBalance,
                    JournalEntryDate = journalentrydata.JournalEntryDebitList[i].JournalEntryDate,
                    RemittanceDate = journalentrydata.JournalEntryDebitList[i].RemittanceDate,
                    VoucherType = journalentrydata.JournalEntryDebitList[i].VoucherType,
                    IndexId = journalentrydata.JournalEntryDebitList[i].IndexId
                });
            }

            foreach (var b in JDataJDeb)
            {
                JDataTableJDeb.Rows.Add(b.JournalEntryNumber, b.DebitByAccountId, b.DebitAmount, b.DebitAccountCurrentBalance, b.JournalEntryDate, b.RemittanceDate, b.VoucherType, b.IndexId);
            }

            // The procedure runs only when both sides have at least one line. For example, a
            // voucher with credits but no debits returns OK without touching the database.
            if (JDataTableJCred.Rows.Count > 0 && JDataTableJDeb.Rows.Count > 0)
            {
                // Connection and command exist only for this call. Their using blocks close and
                // dispose them even when ExecuteNonQuery throws.
                string connStr = ConfigurationManager.ConnectionStrings["constr"].ConnectionString;
                using (SqlConnection connection = new SqlConnection(connStr))
                {
                    using (SqlCommand command = new SqlCommand("Proc_JournalEntry"))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Connection = connection;
                        // AddWithValue infers SqlDbType.Structured for a DataTable, so each table
                        // reaches the procedure as a table-valued parameter.
                        command.Parameters.AddWithValue("@JCredList", JDataTableJCred);
                        command.Parameters.AddWithValue("@JDebList", JDataTableJDeb);
                        command.Parameters.AddWithValue("@Narration", journalentrydata.Narration);
                        // Every journal voucher is recorded under branch 1.
                        command.Parameters.AddWithValue("@BranchId", 1);
                        // This is the financial-year text worked out above, such as "2023-2024".
                        command.Parameters.AddWithValue("@FinancialYear", CurrentFiancialYear);
                        connection.Open();
                        command.ExecuteNonQuery();
                        connection.Close();
                    }
                }

            }


            return Ok();

        }


        /// <summary>
        /// Stores a contra voucher through Proc_ContraEntry. Along with the lines and narration, it
        /// passes the payer details from the request body. Any exception raised inside is caught
        /// and thrown again to the caller.
        /// </summary>
        [Route("api/JournalEntry/PostContraEntryData/")]
        public IHttpActionResult PostContraEntryData(ContraEntryCreditDebitList contraentrydata)
        {
            try
            {
                if (contraentrydata.Narration == null)
                {
                    contraentrydata.Narration = "";
                }

                for (int i = 0; i < contraentrydata.ContraEntryCreditList.Count; i++)
                {
                    decimal? zero = 0;
                    decimal? credbal= zero;

                    string cr= GetCreditToMinorGroupCode(contraentrydata.ContraEntryCreditList[i].CreditToAccountId);

                    DateTime? certdate = contraentrydata.ContraEntryCreditList[i].ContraEntryDate;
                }
                for (int i = 0; i < contraentrydata.ContraEntryDebitList.Count; i++)
                {
                    decimal? zero = 0;
                    decimal? debbal = zero;

                    string dr = GetCreditToMinorGroupCode(contraentrydata.ContraEntryDebitList[i].DebitByAccountId);

                    DateTime? dbrdate = contraentrydata.ContraEntryDebitList[i].ContraEntryDate;
                    DateTime oDate = Convert.ToDateTime(contraentrydata.ContraEntryDebitList[i].ContraEntryDate);
                    DateTime releaseDate = oDate.AddDays(1);
                }
                DataTable JDataTableCCred = new DataTable();
                DataTable JDataTableCDeb = new DataTable();


                JDataTableCCred.Columns.AddRange(new DataColumn[8] { 
                   new DataColumn("ContraNumber", typeof(int)),
                   new DataColumn("CreditToAccountId", typeof(string)),
                   new DataColumn("CreditAmount",typeof(decimal)),
                   new DataColumn("CreditAccountCurrentBalance",typeof(decimal)),
                   new DataColumn("ContraEntryDate",typeof(string)),
                   new DataColumn("RemittanceDate",typeof(string)),
                   new DataColumn("VoucherType",typeof(string)),
                   new DataColumn("IndexId", typeof(int))});

                // Each contra credit line is copied unchanged, including its RemittanceDate.
                List<ContraEntryCreditList> JDataCCred = new List<ContraEntryCreditList>();
                for (int i = 0; i < contraentrydata.ContraEntryCreditList.Count; i++)
                {
                    JDataCCred.Add(new ContraEntryCreditList()
                    {
                        ContraEntryNumber = contraentrydata.ContraEntryCreditList[i].ContraEntryNumber,
                        CreditToAccountId = contraentrydata.ContraEntryCreditList[i].CreditToAccountId,
                        CreditAmount = contraentrydata.ContraEntryCreditList[i].CreditAmount,
                        CreditAccountCurrentBalance = contraentrydata.ContraEntryCreditList[i].CreditAccountCurrentBalance,
                        ContraEntryDate = contraentrydata.ContraEntryCreditList[i].ContraEntryDate,
                        RemittanceDate = contraentrydata.ContraEntryCreditList[i].RemittanceDate,
                        VoucherType = contraentrydata.ContraEntryCreditList[i].VoucherType,
                        IndexId = contraentrydata.ContraEntryCreditList[i].IndexId
                    });
                }

                foreach (var b in JDataCCred)
                {
                    JDataTableCCred.Rows.Add(b.ContraEntryNumber, b.CreditToAccountId, b.CreditAmount, b.CreditAccountCurrentBalance, b.ContraEntryDate, b.RemittanceDate, b.VoucherType, b.IndexId);
                }

                JDataTableCDeb.Columns.AddRange(new DataColumn[8] { 
                   new DataColumn("ContraEntryNumber", typeof(int)),
                   new DataColumn("DebitToAccountId", typeof(string)),
                   new DataColumn("DebitAmount",typeof(decimal)),
                   new DataColumn("DebitAccountCurrentBalance",typeof(decimal)),
                   new DataColumn("ContraEntryDate",typeof(string)),
                   new DataColumn("RemittanceDate",typeof(string)),
                   new DataColumn("VoucherType",typeof(string)),
                   new DataColumn("IndexId", typeof(int))});

                // On the debit side, RemittanceDate is always written as an empty string, whatever
                // the request carried.
                List<ContraEntryDebitList> JDataCDeb = new List<ContraEntryDebitList>();
                for (int i = 0; i < contraentrydata.ContraEntryDebitList.Count; i++)
                {
                    JDataCDeb.Add(new ContraEntryDebitList()
                    {
                        ContraEntryNumber = contraentrydata.ContraEntryDebitList[i].ContraEntryNumber,
                        DebitByAccountId = contraentrydata.ContraEntryDebitList[i].DebitByAccountId,
                        DebitAmount = contraentrydata.ContraEntryDebitList[i].DebitAmount,
                        DebitAccountCurrentBalance = contraentrydata.ContraEntryDebitList[i].DebitAccountCurrentBalance,
                        ContraEntryDate = contraentrydata.ContraEntryDebitList[i].ContraEntryDate,
                        RemittanceDate = "",
                        VoucherType = contraentrydata.ContraEntryDebitList[i].VoucherType,
                        IndexId = contraentrydata.ContraEntryDebitList[i].IndexId
                    });
                }

                foreach (var b in JDataCDeb)
                {
                    JDataTableCDeb.Rows.Add(b.ContraEntryNumber, b.DebitByAccountId, b.DebitAmount, b.DebitAccountCurrentBalance, b.ContraEntryDate, b.RemittanceDate, b.VoucherType, b.IndexId);
                }
                // As in the journal action, nothing is written unless both tables have rows.
                // Execution still reaches SaveChanges and returns OK either way.
                if (JDataTableCCred.Rows.Count > 0 && JDataTableCDeb.Rows.Count > 0)
                {
                    string connStr = ConfigurationManager.ConnectionStrings["constr"].ConnectionString;
                    using (SqlConnection connection = new SqlConnection(connStr))
                    {
                        using (SqlCommand command = new SqlCommand("Proc_ContraEntry"))
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.Connection = connection;
                            command.Parameters.AddWithValue("@CCredList", JDataTableCCred);
                            command.Parameters.AddWithValue("@CDebList", JDataTableCDeb);
                            command.Parameters.AddWithValue("@Narration", contraentrydata.Narration);
                            // Branch is sent as 1 regardless of the BranchId property on the
                            // request.
                            command.Parameters.AddWithValue("@BranchId", 1);
                            // Only Narration was defaulted to empty above. These payer fields are
                            // passed exactly as received, nulls included.
                            command.Parameters.AddWithValue("@name", contraentrydata.name);
                            command.Parameters.AddWithValue("@adharnum", contraentrydata.adharnum);
                            command.Parameters.AddWithValue("@pannum", contraentrydata.pannum);
                            command.Parameters.AddWithValue("@mobnum", contraentrydata.mobnum);
                            command.Parameters.AddWithValue("@email", contraentrydata.email);
                            command.Parameters.AddWithValue("@areapin", contraentrydata.areapin);
                            command.Parameters.AddWithValue("@address", contraentrydata.address);
                            command.Parameters.AddWithValue("@modeofpayment", contraentrydata.modeofpayment);
                            command.Parameters.AddWithValue("@payingfor", contraentrydata.payingfor);


                            connection.Open();
                            command.ExecuteNonQuery();
                            connection.Close();
                        }
                    }

                }
                // Saves whatever the db context is tracking. That uses the context's own
                // connection, not the SqlConnection used for the procedure.
                db.SaveChanges();
                return Ok();
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }


        /// <summary>
        /// Rewrites an existing contra voucher in place. If either the credit or the debit detail
        /// row for the number is missing, it returns 404 and changes nothing. Otherwise both rows
        /// get the new date, amount, account, account name and narration, and they are saved
        /// together. An audit row is then added in a second save. Only [HttpPost] is declared and
        /// there is no Route attribute, so the URL comes from convention-based routing.
        /// </summary>
        [HttpPost]
        public async Task<IHttpActionResult> PutContra(contraUpdateVM data1)
        {
            try
            {
                // FirstOrDefault means only the first credit row and the first debit row with this
                // voucher number are edited, even if the number has more lines.
                ContraEntryCreditDetail concreddata = db.ContraEntryCreditDetails.Where(c => c.ContraEntryNumber == data1.ContraEntryNumber).FirstOrDefault();
                ContraEntryDebitDetail condebdata = db.ContraEntryDebitDetails.Where(c => c.ContraEntryNumber == data1.ContraEntryNumber).FirstOrDefault();
                if (concreddata == null || condebdata == null)
                {
                    return NotFound();
                }


                concreddata.ContraEntryDate = data1.ContraEntryDate;
                concreddata.CreditAmount = data1.CreditAmount;
                concreddata.CreditToAccountId = data1.CreditToAccountId;
                // The account name is re-read from SubHeadMasters for the new id, and an id that
                // matches nothing stores null.
                concreddata.CreditToAccountName = GetDebitToMinorGroupName(data1.CreditToAccountId);
                concreddata.Narration = data1.Narration;

                // Marking the entity Modified makes the next save write every mapped column of the
                // row, not only the fields assigned above.
                await Task.Run(() => db.Entry(concreddata).State = System.Data.Entity.EntityState.Modified);




                condebdata.ContraEntryDate = data1.ContraEntryDate;
                condebdata.DebitAmount = data1.DebitAmount;
                condebdata.DebitByAccountId = data1.DebitByAccountId;
                condebdata.DebitByAccountName = GetDebitToMinorGroupName(data1.DebitByAccountId);
                condebdata.Narration = data1.Narration;
                await Task.Run(() => db.Entry(condebdata).State = System.Data.Entity.EntityState.Modified);
                // Both detail rows are committed in this one SaveChangesAsync call, so either both
                // updates persist or neither does.
                await db.SaveChangesAsync();
                
                // The audit row records the edit: ChangedAmt holds the new debit amount as text.
                // It is saved after the voucher update, so if this save fails the update stays in
                // place without its audit row.
                tbl_RecPayEditDetails editdata = new tbl_RecPayEditDetails();
                editdata.ChangedAmt = Convert.ToString(data1.DebitAmount);
                editdata.CreatedOn = DateTime.Now;
                editdata.Ename = data1.Ename;
                editdata.Ereason = data1.Ereason;
                editdata.VoucherNumber = data1.ContraEntryNumber;
                editdata.VoucherType = "Contra";

                db.tbl_RecPayEditDetails.Add(editdata);
                db.SaveChanges();

                return Ok("success");
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// Returns the SubHeadCode of the SubHeadMasters row whose ID, turned into a string, equals
        /// the given text, or null when none matches. Because the match is on text, "07" does not
        /// find ID 7.
        /// </summary>
        private string GetDebitToMinorGroupCode(string debitByAccountId)
        {
            string result = db.SubHeadMasters.Where(c => c.ID.ToString() == debitByAccountId).Select(c => c.SubHeadCode).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// Runs the same query as GetDebitToMinorGroupCode and returns SubHeadCode for the matching
        /// ID, or null.
        /// </summary>
        private string GetCreditToMinorGroupCode(string accountId)
        {
            string result = db.SubHeadMasters.Where(c => c.ID.ToString() == accountId).Select(c => c.SubHeadCode).FirstOrDefault();
            return result;
        }
        /// <summary>
        /// Returns the SubHead name rather than the code, using the same string match on ID.
        /// PutContra calls it for both the credit and the debit account.
        /// </summary>
        private string GetDebitToMinorGroupName(string accountId)
        {
            string result = db.SubHeadMasters.Where(c => c.ID.ToString() == accountId).Select(c => c.SubHead).FirstOrDefault();
            return result;
        }
        /// <summary>
        /// Runs the same lookup as GetDebitToMinorGroupName and returns SubHead, or null when no ID
        /// matches.
        /// </summary>
        private string GetCreditToMinorGroupName(string creditToAccountId)
        {
            string result = db.SubHeadMasters.Where(c => c.ID.ToString() == creditToAccountId).Select(c => c.SubHead).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// This Entity Framework context is shared by PutContra, the lookup helpers and the save at
        /// the end of PostContraEntryData. It is created along with the controller.
        /// </summary>
        CpsEntities db = new CpsEntities();

        /// <summary>
        /// Releases the context when Web API disposes the controller. On the finalizer path, where
        /// disposing is false, db is left alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                db.Dispose();
            }
            base.Dispose(disposing);
        }

        public class ContraEntryCreditList
        {
            public int? ContraEntryNumber { set; get; }
            public string CreditToAccountId { set; get; }
            public decimal? CreditAmount { set; get; }
            public decimal? CreditAccountCurrentBalance { set; get; }
            public DateTime? ContraEntryDate { set; get; }
            public string RemittanceDate { set; get; }
            public string VoucherType { set; get; }
            public int IndexId { set; get; }
        }

        /// <summary>
        /// Request model for one contra debit line. During posting its RemittanceDate is replaced
        /// by an empty string.
        /// </summary>
        public class ContraEntryDebitList
        {
            public int? ContraEntryNumber { set; get; }
            public string DebitByAccountId { set; get; }
            public decimal? DebitAmount { set; get; }
            public decimal? DebitAccountCurrentBalance { set; get; }
            public DateTime? ContraEntryDate { set; get; }
            public string RemittanceDate { set; get; }
            public string VoucherType { set; get; }
            public int IndexId { set; get; }
        }

        /// <summary>
        /// Body of the contra posting request: both line lists, narration, and payer details, which
        /// are forwarded as individual procedure parameters.
        /// </summary>
        public class ContraEntryCreditDebitList
        {
            public List<ContraEntryCreditList> ContraEntryCreditList { get; set; }
            public List<ContraEntryDebitList> ContraEntryDebitList { get; set; }

            public string Narration { get; set; }
            public int? BranchId { get; set; }

            public string name { get; set; }
            public string adharnum { get; set; }
            public string pannum { get; set; }
            public string mobnum { get; set; }
            public string email { get; set; }
            public string areapin { get; set; }
            public string address { get; set; }
            public string modeofpayment { get; set; }
            public string payingfor { get; set; }
        }

        /// <summary>
        /// Body of PutContra: the voucher number, one new debit account and one new credit account
        /// with their amounts, a narration and a date shared by both rows, and the editor name and
        /// reason stored in the audit row.
        /// </summary>
        public class contraUpdateVM
        {
            public int ContraEntryNumber { set; get; }
            public string DebitByAccountId { set; get; }
            public string CreditToAccountId { set; get; }
            public decimal DebitAmount { set; get; }
            public decimal CreditAmount { set; get; }
            public string Narration { set; get; }
            public string Ename { set; get; }
            public string Ereason { set; get; }
            public DateTime ContraEntryDate { set; get; }
        }

    }
}
