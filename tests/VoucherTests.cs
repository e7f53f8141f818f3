/*
 * Integration tests post receipts, payments, journal entries and contra entries through the
 * accounting API, then read them back through report routes to check the account lines, balances,
 * numbering, deletion, attachments and financial-year rules. Each test takes a fresh voucher
 * number through Next and builds its body with Receipt, Payment, Journal or Contra, which expand
 * (account id, amount) pairs through Rows. It compares report lines flattened to text by Line and
 * Lines. Account ids refer to the seed rows listed above the class, and the Db helper from the
 * school tests reads or adjusts tables directly. A test that changes a shared opening balance puts
 * it back at its end.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BILLING.API.Tests
{
    // Seed ids: SubHeadMaster 1 Cash, 2 Federal Bank, 3 ICICI Bank, 4 IndusInd Bank, 5 Room 101, 6 Room 102,
    // 7 Sundry Creditor, 8 General Donations, 9 Staff Salary; MinorGroupMaster 10 = 1132-2-3 ICICI Bank,
    // 12 = 2001-1-01 Donations, 13 = 2002-1-01 Salaries; FinancialYearMaster 2 = 2021-2022, 3 = 2022-2023.
    public class VoucherTests : ApiTest
    {
        /// <summary>
        /// Same connection string as the school tests; the Db calls here must reach the database
        /// the API posts to.
        /// </summary>
        static readonly string Constr = ConfigurationManager.ConnectionStrings["constr"].ConnectionString;

        public VoucherTests(ApiFixture fixture) : base(fixture) { }

        [Fact]
        public void ReceiptIsPostedLoadedAndEdited()
        {
            // Next gives the number the API offers for the next receipt, so this voucher does not
            // collide with those posted earlier.
            var n = Next("Receipt");
            // PostReceipt answers 1 on success; the credit side splits 1000 into 700 and 300
            // across two sub-heads, and the debit side books the whole 1000 to account 1.
            Assert.Equal(1, (int)Post("api/Receipt/PostReceipt", Receipt(n, "15-06-2021", new[] { ("8", 700m), ("5", 300m) }, new[] { ("1", 1000m) })));
            // The report route takes the voucher number and the financial-year id joined by a
            // hyphen; in the reply, v holds the credit lines and w the debit lines.
            var rec = Get($"api/Report/GetRecData/{n}-2");
            // Each line shows the sub-head code, name and amount; Lines orders them by ID.
            Assert.Equal(new[] { "2001-1-01-001 General Donations 700", "1301-B-001 Room 101 300" }, Lines(rec["v"], "Credit"));
            Assert.Equal(new[] { "1001-A-001 Cash 1000" }, Lines(rec["w"], "Debit"));
            // Every line on either side repeats the header fields: year name, payer name and pin.
            Assert.All(rec["v"].Concat(rec["w"]), l => Assert.Equal("2021-2022 T1 donor 682001", $"{l["Fy"]} {l["name"]} {l["areapin"]}"));

            // The edit sends one credit line and one debit line, with a new date and a new name.
            var edit = Receipt(n, "16-06-2021", new[] { ("6", 750m) }, new[] { ("2", 1050m) }, name: "T1 donor edited");
            Assert.Equal("success", (string)Post("api/Receipt/PutReceipt", edit));
            rec = Get($"api/Report/GetRecData/{n}-2");
            // The single credit line of the edit replaces the first one, and the second line of
            // 300 stays, so 750 + 300 = 1050 matches the edited debit.
            Assert.Equal(new[] { "1301-B-002 Room 102 750", "1301-B-001 Room 101 300" }, Lines(rec["v"], "Credit"));
            Assert.Equal(new[] { "1001-A-002 Federal Bank 1050" }, Lines(rec["w"], "Debit"));
            // Date and name are read from the first debit line.
            Assert.Equal("16-06-2021 T1 donor edited", $"{rec["w"][0]["ReceiptDate"]} {rec["w"][0]["name"]}");
        }

        [Fact]
        public void PayuReceiptStoresTheVoucherAndItsAttachment()
        {
            var n = Next("Receipt");
            // txn sets the online transaction id and branch the BranchId; both stay null for
            // regular receipts.
            var body = Receipt(n, "20-09-2021", new[] { ("8", 400m), ("5", 100m) }, new[] { ("1", 500m) }, txn: "T1-PAYU-" + n, branch: 2);
            // The online receipt route also answers 1 on success.
            Assert.Equal(1, (int)Post("api/Receipt/PostReceiptpayu", body));
            var rec = Get($"api/Report/GetRecData/{n}-2");
            Assert.Equal(new[] { "2001-1-01-001 General Donations 400", "1301-B-001 Room 101 100" }, Lines(rec["v"], "Credit"));
            Assert.Equal(new[] { "1001-A-001 Cash 500" }, Lines(rec["w"], "Debit"));
            // Online lines carry the year too; the ledger query that follows finds three rows,
            // matching the two credit lines and the one debit line.
            Assert.All(rec["v"], l => Assert.Equal("2021-2022", (string)l["Fy"]));
            // its lines reach the ledger of all receipts and payments under the branch it was posted for
            Assert.Equal(new[] { 2, 2, 2 }, Db.Query(Constr, "SELECT BranchId FROM tbl_AllReceiptsAndPayments WHERE TransactionNumber = @p0 AND VoucherType = 'Receipt'", n).Select(r => (int)r[0]));
            // The attachment row keeps the receipt number, FileName and FileBlobLink as they were
            // sent in the body.
            var doc = Get($"api/Custom/GetPerticularrecieptDocuments/{n}").Single();
            Assert.Equal($"{n} {n}.pdf https://blob.test/receipts/{n}.pdf", $"{doc["Recieptnumber"]} {doc["FileName"]} {doc["FileBlobLink"]}");
        }

        [Fact]
        public void PayuReceiptIsRefusedForARepeatedTransactionOrAnotherYear()
        {
            var n = Next("Receipt");
            // The first online receipt with its transaction id is taken and answers 1.
            Assert.Equal(1, (int)Post("api/Receipt/PostReceiptpayu", Receipt(n, "31-03-2022", new[] { ("8", 10m) }, new[] { ("1", 10m) }, txn: "T1-TXN-" + n)));
            // A new number that reuses the transaction id answers 0 and stores nothing, as the
            // empty report for n + 1 shows.
            Assert.Equal(0, (int)Post("api/Receipt/PostReceiptpayu", Receipt(n + 1, "31-03-2022", new[] { ("8", 10m) }, new[] { ("1", 10m) }, txn: "T1-TXN-" + n)));
            // online receipts are taken only in the latest year of the chart of accounts (2021-2022)
            Assert.Equal(0, (int)Post("api/Receipt/PostReceiptpayu", Receipt(n + 2, "01-04-2022", new[] { ("8", 10m) }, new[] { ("1", 10m) }, txn: "T1-TXN-" + (n + 2))));
            Assert.Single(Get($"api/Report/GetRecData/{n}-2")["v"]);
            Assert.Empty(Get($"api/Report/GetRecData/{n + 1}-2")["v"]);
            // The refused receipt is looked for in year 3, where its date would place it.
            Assert.Empty(Get($"api/Report/GetRecData/{n + 2}-3")["v"]);

            // a refused or failed online receipt keeps neither its transaction id nor an attachment: it is posted again
            Assert.Equal(1, (int)Post("api/Receipt/PostReceiptpayu", Receipt(n + 2, "31-03-2022", new[] { ("8", 10m) }, new[] { ("1", 10m) }, txn: "T1-TXN-" + (n + 2))));
            // JObject.FromObject makes the body editable; nulling the second credit line's
            // ReceiptDate makes the API answer 500.
            var failed = JObject.FromObject(Receipt(n + 3, "31-03-2022", new[] { ("8", 10m), ("5", 5m) }, new[] { ("1", 15m) }, txn: "T1-TXN-" + (n + 3)));
            failed["CreditList"][1]["ReceiptDate"] = null;
            Assert.Equal(HttpStatusCode.InternalServerError, Raw(HttpMethod.Post, "api/Receipt/PostReceiptpayu", failed).StatusCode);
            // The same number and transaction id are accepted on the retry, which shows the failed
            // post kept neither of them.
            Assert.Equal(1, (int)Post("api/Receipt/PostReceiptpayu", Receipt(n + 3, "31-03-2022", new[] { ("8", 15m) }, new[] { ("1", 15m) }, txn: "T1-TXN-" + (n + 3))));
            // Exactly one attachment row exists for the number after the failed attempt and the
            // retry.
            Assert.Single(Db.Query(Constr, "SELECT Id FROM recieptfolderdetail WHERE Recieptnumber = @p0", (n + 3).ToString()));
        }

        [Fact]
        public void PaymentIsPostedLoadedAndEditedKeepingAadhaarAndPin()
        {
            var p = Next("Payment");
            // One credit of 900 from account 2 pays two debits, 600 and 300.
            Assert.Equal(1, (int)Post("api/Payment/PostPaymentData", Payment(p, "20-07-2021", new[] { ("2", 900m) }, new[] { ("9", 600m), ("7", 300m) })));
            var pay = Get($"api/Report/GetPayData/{p}-2");
            // Payment reports hold one object per side, not arrays, and the debit shown is the
            // first one, 600.
            Assert.Equal("1001-A-002 Federal Bank 900", Line(pay["v"], "Credit"));
            Assert.Equal("2002-1-01-001 Staff Salary 600", Line(pay["w"], "Debit"));
            // a holds the group name of the debit account, and deductionamount echoes the 50 sent
            // in the body.
            Assert.Equal("Salaries 50 2021-2022", $"{pay["a"]} {pay["w"]["deductionamount"]} {pay["v"]["Fy"]}");

            // fyId 2 names the year of the edit, which also changes the pin.
            var edit = Payment(p, "21-07-2021", new[] { ("3", 950m) }, new[] { ("7", 650m) }, areapin: "682035", fyId: "2");
            Assert.Equal("success", (string)Post("api/Payment/PutPayment", edit));
            pay = Get($"api/Report/GetPayData/{p}-2");
            Assert.Equal("1001-A-003 ICICI Bank 950", Line(pay["v"], "Credit"));
            Assert.Equal("1121-2-01-001 Sundry Creditor 650", Line(pay["w"], "Debit"));
            // a now follows the group of the new debit account.
            Assert.Equal("Sundry Creditors", (string)pay["a"]);
            // Both sides carry the new date, the unchanged adharnum and the new pin.
            foreach (var side in new[] { pay["v"], pay["w"] })
                Assert.Equal("21-07-2021 1111-2222-3333 682035", $"{side["PaymentDate"]} {side["adharnum"]} {side["areapin"]}");
        }

        [Fact]
        public void EditsOfVouchersWithoutADebitRowAreRefusedAndChangeNothing()
        {
            var p = Next("Payment");
            Post("api/Payment/PostPaymentData", Payment(p, "26-07-2021", new[] { ("2", 70m) }, new[] { ("7", 70m) }));
            // Deleting the debit rows directly leaves a payment with credit lines only.
            Db.Query(Constr, "DELETE FROM PaymentDebitDetail WHERE PaymentNumber = @p0", p);
            // The edit answers 404, and the credit line still shows 70, so nothing was changed
            // before the missing debit rows were found.
            Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Post, "api/Payment/PutPayment", Payment(p, "27-07-2021", new[] { ("3", 80m) }, new[] { ("7", 80m) }, fyId: "2")).StatusCode);
            Assert.Equal("1001-A-002 Federal Bank 70", Line(Get($"api/Report/GetPayData/{p}-2")["v"], "Credit"));
            // The half-deleted payment is removed through the regular delete route.
            Get($"api/Custom/deletePayRow/{p}-2");

            var r = Next("Receipt");
            Post("api/Receipt/PostReceipt", Receipt(r, "26-07-2021", new[] { ("5", 60m) }, new[] { ("1", 60m) }));
            Db.Query(Constr, "DELETE FROM ReceiptDebitDetail WHERE ReceiptNumber = @p0", r);
            // Receipts behave alike: 404, and the credit line keeps 60.
            Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Post, "api/Receipt/PutReceipt", Receipt(r, "27-07-2021", new[] { ("6", 90m) }, new[] { ("2", 90m) })).StatusCode);
            Assert.Equal(new[] { "1301-B-001 Room 101 60" }, Lines(Get($"api/Report/GetRecData/{r}-2")["v"], "Credit"));
            Get($"api/Custom/deleteRecRow/{r}");
        }

        [Fact]
        public void JournalEntryIsPostedWithItsLines()
        {
            var j = Next("JournalEntry");
            // Journal dates are ISO year-month-day text, unlike the day-first text of receipts and
            // payments.
            Post("api/JournalEntry/PostJournalEntryData/", Journal(j, "2021-11-05", new[] { ("8", 250m) }, new[] { ("9", 150m), ("1", 100m) }));
            // Lines are found by their narration, which Journal builds from the voucher number.
            // Each is flattened to number, credit account, credit amount, debit account and debit
            // amount.
            var lines = ((JArray)Get("api/Report/GetJournalEntryDetails")).Where(l => (string)l["narration"] == "T1 journal " + j)
                .Select(l => $"{l["JournalEntryNumber"]}|{l["Creditaccount"]}|{(decimal)l["Creditamount"]:0.##}|{l["Debitaccount"]}|{(decimal)l["Debitamount"]:0.##}");
            // The report merges both sides into one list: the first row has the number and the
            // credit of 250 with an empty debit, and each debit row has an empty number and a
            // credit of 0.
            Assert.Equal(new[] { $"{j}|General Donations|250||0", "||0|Staff Salary|150", "||0|Cash|100" }, lines);
        }

        [Fact]
        public void ContraIsPostedLoadedAndEditedByAccountId()
        {
            var c = Next("ContraEntry");
            // Contra dates are DateTime values rather than text.
            Post("api/JournalEntry/PostContraEntryData/", Contra(c, new DateTime(2021, 8, 10), new[] { ("2", 5000m) }, new[] { ("1", 3000m), ("4", 2000m) }));
            var con = Get($"api/Report/GetConData/{c}");
            // Contra lines show the account id as posted, 2, rather than a sub-head code.
            Assert.Equal("2 Federal Bank 5000", Line(con["v"], "Credit"));
            Assert.Equal("1 Cash 3000", Line(con["w"], "Debit"));
            Assert.Equal(new DateTime(2021, 8, 10), (DateTime)con["v"]["ContraEntryDate"]);
            Assert.Equal("deposit", (string)con["w"]["payingfor"]);

            // PutContra takes one flat pair of accounts and amounts rather than line lists, plus
            // the Ename and Ereason fields.
            Assert.Equal("success", (string)Post("api/JournalEntry/PutContra", new
            {
                ContraEntryNumber = c, CreditToAccountId = "2", DebitByAccountId = "3", CreditAmount = 6000m, DebitAmount = 6000m,
                Narration = "T1 contra edited", Ename = "T1", Ereason = "amount", ContraEntryDate = new DateTime(2021, 8, 11)
            }));
            con = Get($"api/Report/GetConData/{c}");
            Assert.Equal("2 Federal Bank 6000", Line(con["v"], "Credit"));
            // The debit moves from account 1 to account 3 with the new 6000.
            Assert.Equal("3 ICICI Bank 6000", Line(con["w"], "Debit"));
            Assert.Equal(new DateTime(2021, 8, 11), (DateTime)con["w"]["ContraEntryDate"]);
        }

        [Fact]
        public void NextVoucherNumbersFollowThePostedOnes()
        {
            // Fresh numbers for all four kinds are read before anything is posted.
            int r = Next("Receipt"), j = Next("JournalEntry"), c = Next("ContraEntry"), p = Next("Payment");
            // Receipts jump ahead by 4, journals by 2 and contras by 3, so the next numbers must
            // follow the highest number posted.
            Post("api/Receipt/PostReceipt", Receipt(r + 4, "12-10-2021", new[] { ("8", 5m) }, new[] { ("1", 5m) }));
            Post("api/JournalEntry/PostJournalEntryData/", Journal(j + 2, "2021-10-12", new[] { ("8", 5m) }, new[] { ("9", 5m) }));
            Post("api/JournalEntry/PostContraEntryData/", Contra(c + 3, new DateTime(2021, 10, 12), new[] { ("2", 5m) }, new[] { ("1", 5m) }));
            // payment numbers go on from the last payment posted, the others from the highest number
            Post("api/Payment/PostPaymentData", Payment(p + 20, "12-10-2024", new[] { ("2", 5m) }, new[] { ("7", 5m) }));
            // Payment p + 20 goes first and p + 6 second; the next payment number is p + 7,
            // following the later post and not the higher number.
            Post("api/Payment/PostPaymentData", Payment(p + 6, "13-10-2024", new[] { ("2", 5m) }, new[] { ("7", 5m) }));
            Assert.Equal(new[] { r + 5, j + 3, c + 4, p + 7 }, new[] { Next("Receipt"), Next("JournalEntry"), Next("ContraEntry"), Next("Payment") });
        }

        [Fact]
        public void VouchersAreDeleted()
        {
            var r = Next("Receipt");
            // An online receipt with two credits and an attachment is the one to delete.
            Post("api/Receipt/PostReceiptpayu", Receipt(r, "22-09-2021", new[] { ("5", 200m), ("6", 300m) }, new[] { ("1", 500m) }, txn: "T1-DEL-" + r));
            // Receipt r + 1 must survive the deletion of r.
            Post("api/Receipt/PostReceipt", Receipt(r + 1, "22-09-2021", new[] { ("6", 300m) }, new[] { ("1", 300m) }));
            Get($"api/Custom/deleteRecRow/{r}");
            var rec = Get($"api/Report/GetRecData/{r}-2");
            Assert.Empty(rec["v"].Concat(rec["w"]));
            // Deleting the voucher also removed its attachment, so deleting that by number answers
            // 404.
            Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Get, $"api/Custom/Deleterecdoc/{r}").StatusCode);
            Assert.Equal(new[] { "1301-B-002 Room 102 300" }, Lines(Get($"api/Report/GetRecData/{r + 1}-2")["v"], "Credit"));
            // Deleting the same voucher again answers 404.
            Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Get, $"api/Custom/deleteRecRow/{r}").StatusCode);

            var p = Next("Payment");
            Post("api/Payment/PostPaymentData", Payment(p, "25-07-2021", new[] { ("10", 400m) }, new[] { ("7", 150m), ("9", 250m) }));
            // The same payment number is posted in two years. The first credits 400 from sub-head
            // 10, which falls on 1132-2-2 and gives the -400 below.
            Post("api/Payment/PostPaymentData", Payment(p, "25-07-2022", new[] { ("3", 500m) }, new[] { ("7", 500m) }));
            Assert.Equal(-400m, Balance("GetClosingBalance", "25-07-2021", "25-07-2021", "1132-2-2"));
            // Only the year-2 voucher is deleted, and its 400 leaves the balance of 1132-2-2.
            Get($"api/Custom/deletePayRow/{p}-2");
            Assert.Equal(0m, Balance("GetClosingBalance", "25-07-2021", "25-07-2021", "1132-2-2"));
            var pay = Get($"api/Report/GetPayData/{p}-2");
            Assert.Equal(JTokenType.Null, pay["v"].Type);
            Assert.Equal(JTokenType.Null, pay["w"].Type);
            Assert.Equal("1001-A-003 ICICI Bank 500", Line(Get($"api/Report/GetPayData/{p}-3")["v"], "Credit"));
            // Two ledger rows remain for p: the one credit and the one debit of the year-3
            // payment.
            Assert.Equal(2, Db.Query(Constr, "SELECT Id FROM tbl_AllReceiptsAndPayments WHERE TransactionNumber = @p0 AND VoucherType = 'Payment'", p).Count);
            Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Get, $"api/Custom/deletePayRow/{p}-2").StatusCode);

            var c = Next("ContraEntry");
            // A contra with two credit lines checks that deletion removes every line.
            Post("api/JournalEntry/PostContraEntryData/", Contra(c, new DateTime(2021, 9, 22), new[] { ("2", 300m), ("3", 400m) }, new[] { ("1", 700m) }));
            Get($"api/Custom/deletecontraRow/{c}");
            var con = Get($"api/Report/GetConData/{c}");
            Assert.Equal(JTokenType.Null, con["v"].Type);
            Assert.Equal(JTokenType.Null, con["w"].Type);
            Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Get, $"api/Custom/deletecontraRow/{c}").StatusCode);
        }

        [Fact]
        public void VoucherAttachmentsAreListedAndDeletedOneByOne()
        {
            var r = Next("Receipt");
            Post("api/Receipt/PostReceiptpayu", Receipt(r, "23-09-2021", new[] { ("8", 60m), ("5", 40m) }, new[] { ("1", 100m) }, txn: "T1-DOC-" + r));
            // The online receipt stores one attachment when it is posted.
            var first = Get($"api/Custom/GetPerticularrecieptDocuments/{r}").Single();
            // Each Deleterecdoc call deletes one attachment and answers it.
            Assert.Equal((int)first["Id"], (int)Get($"api/Custom/Deleterecdoc/{r}")["Id"]);
            // After the first one is deleted, another shows up with a new Id and the same file
            // name; a second delete leaves none, and a third answers 404.
            var second = Get($"api/Custom/GetPerticularrecieptDocuments/{r}").Single();
            Assert.NotEqual((int)first["Id"], (int)second["Id"]);
            Assert.Equal($"{r}.pdf", (string)second["FileName"]);
            Get($"api/Custom/Deleterecdoc/{r}");
            Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Get, $"api/Custom/Deleterecdoc/{r}").StatusCode);
            Assert.Empty(Get($"api/Custom/GetPerticularrecieptDocuments/{r}"));

            // payment and contra attachments come only from uploads: a voucher without one has none to delete
            var p = Next("Payment");
            // A payment number not yet posted has no attachment in the list, and deleting one
            // answers 404.
            Assert.DoesNotContain((JArray)Get("api/Custom/GetpaymentDocuments"), d => (string)d["Paymentnumber"] == p.ToString());
            Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Get, $"api/Custom/Deletepaydoc/{p}").StatusCode);
            Assert.Empty(Get($"api/Custom/GetPerticularpaymentDocuments/{p}"));
            var c = Next("ContraEntry");
            // The same holds for a contra number not yet posted.
            Assert.DoesNotContain((JArray)Get("api/Custom/GetPerticularcontraDocuments"), d => (string)d["Contranumber"] == c.ToString());
            Assert.Equal(HttpStatusCode.NotFound, Raw(HttpMethod.Get, $"api/Custom/Deletecontradoc/{c}").StatusCode);
        }

        [Fact]
        public void RealisationDatesAreSetOnReceiptCreditAndPaymentDebitLines()
        {
            var r = Next("Receipt");
            Post("api/Receipt/PostReceipt", Receipt(r, "05-08-2021", new[] { ("8", 600m), ("5", 400m) }, new[] { ("2", 1000m) }));
            // One realisation date set for the receipt number lands on every credit line, both
            // shown below.
            Post("api/TransactionOfAccounts/PostUpdateReceiptData/", new { ReceiptNumber = r, RealisationDate = "09-08-2021" });
            Assert.Equal(new[] { "09-08-2021", "09-08-2021" }, Get($"api/Report/GetRecData/{r}-2")["v"].Select(l => (string)l["RealisationDate"]));

            var p = Next("Payment");
            Post("api/Payment/PostPaymentData", Payment(p, "05-08-2021", new[] { ("2", 800m) }, new[] { ("9", 500m), ("7", 300m) }));
            // For payments the realisation date lands on the debit side, read from w.
            Post("api/TransactionOfAccounts/PostUpdatePaymentData/", new { PaymentNumber = p, RealisationDate = "10-08-2021" });
            Assert.Equal("10-08-2021", (string)Get($"api/Report/GetPayData/{p}-2")["w"]["RealisationDate"]);
        }

        [Fact]
        public void OpeningAndClosingBalancesOfAccountsCountReceiptsPaymentsAndContra()
        {
            // getObCb lists year-2 accounts with their stored opening balance; the 1132-2-3 row's
            // Id is needed for updateob.
            var icici = Icici(Get("api/Report/getObCb/2"));
            // updateob answers the text 1; the opening of 1132-2-3 becomes 1000 and is restored at
            // the end.
            Assert.Equal("1", (string)Post("api/Receipt/updateob", new { Id = (int)icici["Id"], AccountID = "1132-2-3", OpeningBalance = 1000m }));
            Assert.Equal(1000m, (decimal)Icici(Get("api/Report/getObCb/2"))["OpeningBalance"]);

            // regular vouchers book sub-head ids (11 = 1132-2-3 ICICI Bank), online receipts MinorGroupMaster ids (10 = 1132-2-3)
            var n = Next("Receipt");
            Post("api/Receipt/PostReceipt", Receipt(n, "02-04-2021", new[] { ("8", 800m) }, new[] { ("11", 800m) }));
            Post("api/Payment/PostPaymentData", Payment(Next("Payment"), "03-04-2021", new[] { ("11", 300m) }, new[] { ("9", 300m) }));
            Post("api/Receipt/PostReceiptpayu", Receipt(n + 1, "04-04-2021", new[] { ("12", 100m) }, new[] { ("10", 100m) }, txn: "T1-OB-" + n));
            // The contra is dated before the period and takes 200 out of account 10. Closing for
            // the first five days gives 1000 + 800 + 100 - 300 = 1600, and for the first two days
            // only 1000 + 800 = 1800. The openings count what happened before the from date, the
            // contra included: 1600 - 200 = 1400 from the sixth, and 1000 + 800 - 200 = 1600 from
            // the third.
            Post("api/JournalEntry/PostContraEntryData/", Contra(Next("ContraEntry"), new DateTime(2021, 3, 15), new[] { ("10", 200m) }, new[] { ("8", 200m) }));

            // 1000 + 800 + 100 - 300; the online receipt counts once: booked again by sub-head id, its 10 would land on Federal Bank (1132-2-2)
            Assert.Equal(new[] { 1600m, 0m, 1800m }, new[] { Balance("GetClosingBalance", "01-04-2021", "05-04-2021"),
                Balance("GetClosingBalance", "01-04-2021", "05-04-2021", "1132-2-2"), Balance("GetClosingBalance", "01-04-2021", "02-04-2021") });
            // the same vouchers before the period, less the contra of 15-03-2021 out of ICICI Bank
            Assert.Equal(new[] { 1400m, 1600m }, new[] { Balance("GetOpeningBalance", "06-04-2021", "30-04-2021"), Balance("GetOpeningBalance", "03-04-2021", "30-04-2021") });
            Post("api/Payment/PostPaymentData", Payment(Next("Payment"), "06-04-2021", new[] { ("11", 1000m) }, new[] { ("9", 1000m) }));
            // The further 1000 paid out just before the period brings the opening to 1400 - 1000 =
            // 400.
            Assert.Equal(400m, Balance("GetOpeningBalance", "07-04-2021", "30-04-2021"));
            // only the accounts of the year asked for
            Assert.All(new[] { "GetOpeningBalance", "GetClosingBalance" }, r => Assert.Empty(Post("api/Report/" + r, new { financialyr = 3, fromdate = "01-04-2022", todate = "05-04-2022" })));
            // Restores the opening balance read at the start, so other tests see the seed value.
            Post("api/Receipt/updateob", new { Id = (int)icici["Id"], AccountID = "1132-2-3", OpeningBalance = (decimal)icici["OpeningBalance"] });
        }

        [Fact]
        public void DepreciationIsChargedOnAssetsWithADebitBalance()
        {
            // the asset groups are those whose codes start with 1102-1, 1102-2 or 1102-3, nine-character ones too
            Db.Query(Constr, "INSERT INTO MinorGroupMaster (MinorGroupCode, MinorGroup, ParentId, FinancialYear) VALUES (@p0, @p1, @p2, @p3)", "1102-1-01", "Office Building", "1102", "2021-2022");
            // The inserted nine-character group exists only while the list is read and is removed
            // before anything is charged.
            var heads = (JArray)Get("api/TransactionOfAccounts/GetAssetsSubHeads/");
            Db.Query(Constr, "DELETE FROM MinorGroupMaster WHERE MinorGroupCode = @p0", "1102-1-01");
            Assert.Equal(new[] { "1102-1", "1102-1-01", "1102-2", "1102-3" }, heads.Select(h => (string)h["MinorGroupCode"]).OrderBy(c => c));
            var land = heads.Single(h => (string)h["MinorGroupCode"] == "1102-1");
            // Depreciation is taken on the opening balance, not on the debit balance: an opening
            // of 800 at 12.5 gives 100.
            decimal ob = (decimal)land["OpeningBalance"], dr = (decimal)land["DebitBalance"], dep = ob * 12.5m / 100;
            // AssetsSubHead carries the group's ID as text.
            Post("api/TransactionOfAccounts/PostDeprecationData/", new { AssetsSubHead = (string)land["ID"], RateofDepreciation = 12.5m });

            // Ordering by ID lets Last pick the newest charge when several exist for the same
            // head.
            var tangible = ((JArray)Post("api/Report/PostDepreciationTangible/")).OrderBy(d => (int)d["ID"]).ToList();
            var charged = tangible.Last(d => (string)d["AssetsSubHead"] == "Land and Buildings");
            // Additions are the debit balance minus the opening; after depreciation the balance is
            // the debit balance minus dep.
            Assert.Equal(new[] { 12.5m, ob, dr - ob, dep, dr, dr - dep },
                new[] { "RateofDepreciation", "OpeningBalance", "Additions", "DepreciationAmount", "BalanceBeforeDepreciation", "BalanceAfterDepreciation" }.Select(f => (decimal)charged[f]));
            // Charging writes the reduced balance back to the group's DebitBalance.
            Assert.Equal(dr - dep, (decimal)((JArray)Get("api/TransactionOfAccounts/GetAssetsSubHeads/")).Single(h => (string)h["MinorGroupCode"] == "1102-1")["DebitBalance"]);
            // The head charged here is tangible and is absent from the intangible list.
            Assert.DoesNotContain((JArray)Post("api/Report/PostDepreciationInTangible/"), d => (string)d["AssetsSubHead"] == "Land and Buildings");

            // an asset without a debit balance is not charged
            var furniture = heads.Single(h => (string)h["MinorGroupCode"] == "1102-2");
            // With no debit balance the route answers the text null and records no charge.
            Assert.Equal("null", (string)Post("api/TransactionOfAccounts/PostDeprecationData/", new { AssetsSubHead = (string)furniture["ID"], RateofDepreciation = 10m }));
            Assert.DoesNotContain((JArray)Post("api/Report/PostDepreciationTangible/"), d => (string)d["AssetsSubHead"] == "Furniture and Fixtures");
        }

        [Fact]
        public void CashBookClosingsKeepTheBankBalanceAndAreListedByPeriod()
        {
            Assert.Empty((JArray)Get("api/Report/PostCashBookOpeningBalance/01-01-2019,31-01-2019"));
            // Three closings are posted, two inside January and one in February.
            foreach (var d in new[] { "10-01-2019", "25-01-2019", "05-02-2019" })
                Post("api/TransactionOfAccounts/PostCashBookClosingData/", new { CashBookClosingDate = d });
            // The from and to dates share one segment, joined by a comma; the February closing
            // falls outside the range.
            var rows = (JArray)Get("api/Report/PostCashBookOpeningBalance/01-01-2019,31-01-2019");
            // the balance is the credit balance of 1132-2-2 Federal Bank in the seed
            Assert.Equal(new[] { "10-01-2019 25000", "25-01-2019 25000" }, rows.Select(c => $"{c["CashBookClosingDate"]} {(decimal)c["CurrentBankBalance"]:0.##}"));
        }

        [Fact]
        public void VouchersFallIntoTheFinancialYearStartingInApril()
        {
            // so does a receipt number: the loader takes the voucher of the year asked for
            var r = Next("Receipt");
            // The same receipt number is posted on the last day of one year and on the first day
            // of the next.
            Post("api/Receipt/PostReceipt", Receipt(r, "31-03-2022", new[] { ("5", 10m) }, new[] { ("1", 10m) }));
            Post("api/Receipt/PostReceipt", Receipt(r, "01-04-2022", new[] { ("6", 20m) }, new[] { ("1", 20m) }));
            // Year 2 loads the March receipt and year 3 the April one.
            Assert.Equal(new[] { "2021-2022 Room 101", "2022-2023 Room 102" }, new[] { 2, 3 }.Select(fy => Get($"api/Report/GetRecData/{r}-{fy}")).Select(rec => $"{rec["w"].Single()["Fy"]} {rec["v"].Single()["CreditToAccountName"]}"));

            // a payment number counts per year: the same number in two years is two vouchers
            var p = Next("Payment");
            Post("api/Payment/PostPaymentData", Payment(p, "31-03-2022", new[] { ("2", 100m) }, new[] { ("7", 100m) }));
            Post("api/Payment/PostPaymentData", Payment(p, "01-04-2022", new[] { ("3", 200m) }, new[] { ("7", 200m) }));
            // The edit with fyId 3 changes only the year-3 payment; the year-2 one keeps 100.
            Post("api/Payment/PutPayment", Payment(p, "02-04-2022", new[] { ("3", 250m) }, new[] { ("7", 250m) }, fyId: "3"));
            Assert.Equal("1001-A-002 Federal Bank 100", Line(Get($"api/Report/GetPayData/{p}-2")["v"], "Credit"));
            Assert.Equal("1001-A-003 ICICI Bank 250", Line(Get($"api/Report/GetPayData/{p}-3")["v"], "Credit"));

            // Reads the trial-balance debit of sub-head 2002-1-01-001 for a given year.
            decimal Salary(int fy) => (decimal)((JArray)Get($"api/Report/PostTrialBalance/{fy}")).Single(s => (string)s["SubHeadCode"] == "2002-1-01-001")["DebitAmount"];
            // Baselines are taken first, so entries from other tests do not affect the comparison.
            decimal before2 = Salary(2), before3 = Salary(3);
            var j = Next("JournalEntry");
            Post("api/JournalEntry/PostJournalEntryData/", Journal(j, "2022-03-31", new[] { ("8", 70m) }, new[] { ("9", 70m) }));
            Post("api/JournalEntry/PostJournalEntryData/", Journal(j + 1, "2022-04-01", new[] { ("8", 30m) }, new[] { ("9", 30m) }));
            // 70 lands in year 2 and 30 in year 3, each year's journal falling by its date.
            Assert.Equal(new[] { before2 + 70, before3 + 30 }, new[] { Salary(2), Salary(3) });
        }

        /// <summary>
        /// The route is built from kind, which must be Receipt, Payment, JournalEntry or
        /// ContraEntry.
        /// </summary>
        int Next(string kind) => (int)Get($"api/TransactionOfAccounts/GetNew{kind}Number");

        /// <summary>
        /// Single fails when the 1132-2-3 row is missing or repeated.
        /// </summary>
        static JToken Icici(JToken accounts) => accounts.Single(a => (string)a["AccountID"] == "1132-2-3");

        /// <summary>
        /// Posts a year-2 balance report and reads the account's OpeningBalance field, for both
        /// GetOpeningBalance and GetClosingBalance; the account defaults to 1132-2-3.
        /// </summary>
        decimal Balance(string report, string from, string to, string account = "1132-2-3") =>
            (decimal)Post("api/Report/" + report, new { financialyr = 2, fromdate = from, todate = to }).Single(a => (string)a["AccountID"] == account)["OpeningBalance"];

        /// <summary>
        /// The 0.## format drops trailing zeros: 700.00 prints as 700 and 12.50 as 12.5.
        /// </summary>
        static string Line(JToken l, string side) => side == "Credit"
            ? $"{l["CreditToAccountId"]} {l["CreditToAccountName"]} {(decimal)l["CreditAmount"]:0.##}"
            : $"{l["DebitByAccountId"]} {l["DebitByAccountName"]} {(decimal)l["DebitAmount"]:0.##}";

        /// <summary>
        /// Orders lines by ID before flattening, so the expected arrays list lines in ID order.
        /// </summary>
        static string[] Lines(JToken lines, string side) => lines.OrderBy(l => (int)l["ID"]).Select(l => Line(l, side)).ToArray();

        /// <summary>
        /// Keys depend on kind and side: kind Receipt, side Credit and the pair ("8", 700) give
        /// ReceiptNumber, ReceiptDate, VoucherType, CreditAmount 700 and CreditToAccountId 8; side
        /// Debit uses DebitAmount and DebitByAccountId.
        /// </summary>
        static Dictionary<string, object>[] Rows(string kind, string side, int n, object date, string type, (string Id, decimal Amount)[] rows) =>
            rows.Select(r => new Dictionary<string, object>
            {
                [kind + "Number"] = n, [kind + "Date"] = date, ["VoucherType"] = type, [side + "Amount"] = r.Amount,
                [side == "Credit" ? "CreditToAccountId" : "DebitByAccountId"] = r.Id,
            }).ToArray();

        /// <summary>
        /// FileName and FileBlobLink are built from the number; txn and branch default to null for
        /// regular receipts.
        /// </summary>
        static object Receipt(int n, string date, (string, decimal)[] credit, (string, decimal)[] debit, string name = "T1 donor", string txn = null, int? branch = null) => new
        {
            ReceiptDate = date, Narration = "T1 receipt " + n, name, adharnum = "1111-2222-3333", areapin = "682001", modeofpayment = "Cash",
            transactionId = txn, BranchId = branch, FileName = n + ".pdf", FileBlobLink = $"https://blob.test/receipts/{n}.pdf",
            CreditList = Rows("Receipt", "Credit", n, date, "Receipt", credit), DebitList = Rows("Receipt", "Debit", n, date, "Receipt", debit),
        };

        /// <summary>
        /// Financialyear carries fyId, which is null on posts and set for edits; deductionamount is
        /// always the text 50.
        /// </summary>
        static object Payment(int n, string date, (string, decimal)[] credit, (string, decimal)[] debit, string areapin = "682001", string fyId = null) => new
        {
            PaymentDate = date, Financialyear = fyId, Narration = "T1 payment " + n, name = "T1 payee", adharnum = "1111-2222-3333", areapin,
            deductionamount = "50", vouchernumber = "V" + n,
            PaymentCreditList = Rows("Payment", "Credit", n, date, "Payment", credit), PaymentDebitList = Rows("Payment", "Debit", n, date, "Payment", debit),
        };

        /// <summary>
        /// A journal has no header date; only its lines carry one, with VoucherType Journal.
        /// </summary>
        static object Journal(int n, string date, (string, decimal)[] credit, (string, decimal)[] debit) => new
        {
            Narration = "T1 journal " + n,
            JournalEntryCreditList = Rows("JournalEntry", "Credit", n, date, "Journal", credit), JournalEntryDebitList = Rows("JournalEntry", "Debit", n, date, "Journal", debit),
        };

        /// <summary>
        /// name and payingfor are header fields, read back on the debit side.
        /// </summary>
        static object Contra(int n, DateTime date, (string, decimal)[] credit, (string, decimal)[] debit) => new
        {
            Narration = "T1 contra " + n, name = "T1", payingfor = "deposit",
            ContraEntryCreditList = Rows("ContraEntry", "Credit", n, date, "Contra", credit), ContraEntryDebitList = Rows("ContraEntry", "Debit", n, date, "Contra", debit),
        };
    }
}
