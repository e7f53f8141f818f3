/*
 * Drives the billing API's report endpoints end to end. Each test posts receipts, payments,
 * journals and contras through the same voucher endpoints a client uses. It then reads cash books,
 * bank books, ledgers, trial balances, balance sheets, reconciliation lists, registers or
 * room-admission data and checks the rows. The private helpers build the voucher bodies, so a test
 * names only a number, a date, the accounts and the amount, and the lookup helpers find rows by a
 * field's string value. Tests that read running totals or openings take the report before posting
 * and compare differences, so only that test's own vouchers count toward the figure. Every test
 * uses its own voucher numbers, so each row can be singled out.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BILLING.API.Tests
{
    // Reports over vouchers posted as a client posts them. Account ids are SubHeadMaster IDs (src/App_Data/Cps.sql):
    // 1 Cash, 2 Federal, 3 ICICI, 4 IndusInd, 5 Room 101, 6 Room 102, 7 Sundry Creditor, 8 Donations, 9 Salary, 10 Federal (1132-2-2).
    public class ReportTests : ApiTest
    {
        public ReportTests(ApiFixture fixture) : base(fixture) { }

        /// <summary>
        /// Posts a one-line receipt: the amount is credited to account cr and debited to account
        /// dr, both lines dated by the same dd-MM-yyyy string. Passing drNo gives the debit line
        /// another voucher number, which leaves receipt no without a matching debit line. Note the
        /// argument order cr then dr, the reverse of Payment.
        /// </summary>
        void Receipt(int no, string date, string cr, string dr, decimal amount, string cheque = null, int? drNo = null) =>
            Post("api/Receipt/PostReceipt", new
            {
                ReceiptDate = date, ChequeNumber = cheque, modeofpayment = "Cash", BranchId = 1,
                CreditList = new[] { new { ReceiptNumber = no, CreditToAccountId = cr, CreditAmount = amount, ReceiptDate = date, VoucherType = "Receipt" } },
                DebitList = new[] { new { ReceiptNumber = drNo ?? no, DebitByAccountId = dr, DebitAmount = amount, ReceiptDate = date, VoucherType = "Receipt" } }
            });

        /// <summary>
        /// Posts a one-line payment with the debit account before the credit account, so
        /// Payment(71411, "10-07-2023", "9", "1", 400) debits account 9 and credits cash. Passing
        /// crNo gives only the credit line another number, while the debit line keeps no.
        /// </summary>
        void Payment(int no, string date, string dr, string cr, decimal amount, string cheque = null, int? crNo = null) =>
            Post("api/Payment/PostPaymentData", new
            {
                PaymentDate = date, ChequeNumber = cheque, BranchId = 1,
                PaymentCreditList = new[] { new { PaymentNumber = crNo ?? no, CreditToAccountId = cr, CreditAmount = amount, PaymentDate = date, VoucherType = "Payment" } },
                PaymentDebitList = new[] { new { PaymentNumber = no, DebitByAccountId = dr, DebitAmount = amount, PaymentDate = date, VoucherType = "Payment" } }
            });

        /// <summary>
        /// Posts one credit line of the given amount against any number of debit lines. Nothing
        /// here checks that the debits add up to the credit, so callers pass matching figures.
        /// Journal dates are written yyyy-MM-dd, unlike the dd-MM-yyyy strings of receipts and
        /// payments.
        /// </summary>
        void Journal(int no, string date, string cr, decimal amount, params (string account, decimal amount)[] debits) =>
            Post("api/JournalEntry/PostJournalEntryData/", new
            {
                JournalEntryCreditList = new[] { new { JournalEntryNumber = no, CreditToAccountId = cr, CreditAmount = amount, JournalEntryDate = date, VoucherType = "Journal" } },
                JournalEntryDebitList = debits.Select(d => new { JournalEntryNumber = no, DebitByAccountId = d.account, DebitAmount = d.amount, JournalEntryDate = date, VoucherType = "Journal" })
            });

        /// <summary>
        /// Posts a contra that moves the amount from account cr to account dr, with DateTime dates
        /// rather than strings. Passing crDate dates the credit line separately, so the credit line
        /// can fall outside a report's range while its debit line falls inside.
        /// </summary>
        void Contra(int no, DateTime date, string cr, string dr, decimal amount, DateTime? crDate = null) =>
            Post("api/JournalEntry/PostContraEntryData/", new
            {
                ContraEntryCreditList = new[] { new { ContraEntryNumber = no, CreditToAccountId = cr, CreditAmount = amount, ContraEntryDate = crDate ?? date, VoucherType = "Contra" } },
                ContraEntryDebitList = new[] { new { ContraEntryNumber = no, DebitByAccountId = dr, DebitAmount = amount, ContraEntryDate = date, VoucherType = "Contra" } }
            });

        /// <summary>
        /// Posts through the online receipt endpoint with a transaction id built from the voucher
        /// number, and fails unless the response reads as the integer 1. The profit-and-loss test
        /// shows that the reports read its account ids as minor group ids, not sub-head ids.
        /// </summary>
        void OnlineReceipt(int no, string date, string cr, string dr, decimal amount) =>
            Assert.Equal(1, (int)Post("api/Receipt/PostReceiptpayu", new
            {
                ReceiptDate = date, transactionId = "T2-" + no,
                CreditList = new[] { new { ReceiptNumber = no, CreditToAccountId = cr, CreditAmount = amount, ReceiptDate = date, VoucherType = "Receipt" } },
                DebitList = new[] { new { ReceiptNumber = no, DebitByAccountId = dr, DebitAmount = amount, ReceiptDate = date, VoucherType = "Receipt" } }
            }));

        /// <summary>
        /// Sends a GET that carries a JSON body through Raw, for the report that reads its date
        /// range, year string and branch from that body.
        /// </summary>
        JToken GetWithBody(string url, object body)
        {
            var response = Raw(HttpMethod.Get, url, body);
            var text = response.Content.ReadAsStringAsync().Result;
            // The assertion message carries the url, the status code and the response text, so a
            // failing call shows its cause rather than surfacing later as a parse error.
            Assert.True(response.IsSuccessStatusCode, url + " -> " + (int)response.StatusCode + " " + text);
            return JToken.Parse(text);
        }

        /// <summary>
        /// Posts with the year passed in the financialYear and financialYear1 headers rather than
        /// in the body. With no body an empty JSON object is sent, and a body can add a to-date
        /// that ends the period early.
        /// </summary>
        JToken TrialBalanceReports(string financialYear, string financialYear1, object body = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "Report/TrialBalanceReports") { Content = new StringContent(JToken.FromObject(body ?? new { }).ToString(), Encoding.UTF8, "application/json") };
            // Callers pass the starting year as financialYear and the year's last day as
            // financialYear1, for example 2025 and 2026-03-31.
            request.Headers.Add("financialYear", financialYear);
            request.Headers.Add("financialYear1", financialYear1);
            var response = Client.SendAsync(request).Result;
            var text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, "TrialBalanceReports -> " + (int)response.StatusCode + " " + text);
            return JToken.Parse(text);
        }

        /// <summary>
        /// Finds exactly one row whose field, read as a string, equals value.ToString(), so an int
        /// voucher number matches a numeric JSON field. Single fails on no match and on duplicates,
        /// which is why every test keeps its own voucher numbers.
        /// </summary>
        static JToken Row(JToken list, string field, object value) => list.Single(r => (string)r[field] == value.ToString());
        /// <summary>
        /// Uses the same string comparison as Row, but only asks whether any row matches, for rows
        /// that must be present or absent.
        /// </summary>
        static bool Has(JToken list, string field, object value) => list.Any(r => (string)r[field] == value.ToString());
        /// <summary>
        /// Picks the single row with the given SubHeadCode among the tokens the JSONPath selects
        /// and reads the field as a decimal. A missing or null field reads as 0, so a sub-head with
        /// no total before posting still gives a usable difference.
        /// </summary>
        static decimal Amount(JToken report, string rows, string code, string field) =>
            (decimal?)report.SelectTokens(rows).Single(r => (string)r["SubHeadCode"] == code)[field] ?? 0;
        /// <summary>
        /// Searches MinorHeadList entries at any depth, so it works on reports that nest minor
        /// heads under major heads, and requires exactly one entry with the code.
        /// </summary>
        static JToken Minor(JToken report, string code) => report.SelectTokens("$..MinorHeadList[*]").Single(m => (string)m["MinorHeadCode"] == code);
        /// <summary>
        /// Formats today shifted by the given number of days as dd-MM-yyyy with the invariant
        /// culture, the format the room-history search is called with.
        /// </summary>
        static string Day(int days) => DateTime.Today.AddDays(days).ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);

        [Fact]
        public void CashBookListsTheCashVouchersOfTheRange()
        {
            // Openings as of 12 and 10 July are read before posting, so the closing checks measure
            // only the vouchers posted below.
            decimal before12 = (decimal)Get("api/Report/getPrevRecandPayCash/2023-07-12"), before10 = (decimal)Get("api/Report/getPrevRecandPayCash/2023-07-10");
            // The July vouchers are two receipts into cash, a salary payment out of cash on the
            // 10th and a cash-to-Federal contra on the 15th. The August receipt lies outside the
            // range and must not appear.
            Receipt(71401, "05-07-2023", "8", "1", 1000);
            Receipt(71402, "06-07-2023", "5", "1", 700);
            Payment(71411, "10-07-2023", "9", "1", 400);
            Receipt(71403, "05-08-2023", "8", "1", 90);
            Contra(71421, new DateTime(2023, 7, 15), "1", "2", 300);

            // The combined cash book lists receipts, payments and contras in one array, each kind
            // under its own number field. A contra out of cash shows on the payment side with
            // VoucherType C and the receiving bank as PayDebitByAccountName.
            var book = (JArray)Get("api/Report/GetCashBookReceipts/2023-07-01,2023-07-31");
            Assert.Equal(1000m, (decimal)Row(book, "ReceiptNumber", 71401)["RecCreditAmount"]);
            Assert.Equal("Donations", (string)Row(book, "ReceiptNumber", 71401)["minorGroupCode"]);
            Assert.Equal("Rooms", (string)Row(book, "ReceiptNumber", 71402)["minorGroupCode"]);
            var payment = Row(book, "PaymentNumber", 71411);
            Assert.Equal(400m, (decimal)payment["PayDebitAmount"]);
            Assert.Equal("Cash", (string)payment["PayCreditToAccountName"]);
            var contra = Row(book, "ContraEntryNumber", 71421);
            Assert.Equal("C", (string)contra["VoucherType"]);
            Assert.Equal(300m, (decimal)contra["PayDebitAmount"]);
            Assert.Equal("Federal Bank", (string)contra["PayDebitByAccountName"]);
            Assert.False(Has(book, "ReceiptNumber", 71403));
            // Rows come ordered receipt, then payment, then contra, checked by array position.
            Assert.True(book.IndexOf(Row(book, "ReceiptNumber", 71401)) < book.IndexOf(payment) && book.IndexOf(payment) < book.IndexOf(contra));

            // This report puts the same contra under ReceiptNumber and RecCreditAmount, a
            // different field layout from the combined book above.
            var cash = Get("api/Report/getOnlyCashbook/2023-07-01,2023-07-31");
            Assert.Equal(700m, (decimal)Row(cash, "ReceiptNumber", 71402)["RecCreditAmount"]);
            Assert.Equal(400m, (decimal)Row(cash, "PaymentNumber", 71411)["PayDebitAmount"]);
            Assert.Equal(300m, (decimal)Row(cash, "ReceiptNumber", 71421)["RecCreditAmount"]);
            Assert.False(Has(cash, "ReceiptNumber", 71403));

            // Filtered by sub-head code 2001-1-01-001, only the donation receipt credited to
            // account 8 stays; the room receipt of the same month is left out.
            var head = Get("api/Report/getOnlymonthwise/2023-07-01,2023-07-31,2001-1-01-001");
            Assert.Equal(1000m, (decimal)Row(head, "ReceiptNumber", 71401)["RecCreditAmount"]);
            Assert.False(Has(head, "ReceiptNumber", 71402) || Has(head, "ReceiptNumber", 71403));

            // Lists payment lines with the debited head's name, here account 9 as Staff Salary.
            var payments = Get("api/Report/PostPaymentsCashBook/2023-07-01,2023-07-31");
            Assert.Equal(400m, (decimal)Row(payments, "PaymentNumber", 71411)["DebitAmount"]);
            Assert.Equal("Staff Salary", (string)Row(payments, "PaymentNumber", 71411)["DebitByAccountName"]);

            // Only receipts credited to a room sub-head appear, so the donation receipt is absent.
            var rooms = Get("api/Report/getOnlyRoomwise/2023-07-01,2023-07-31");
            Assert.Equal("Room 101", (string)Row(rooms, "ReceiptNumber", 71402)["RecCreditToAccountName"]);
            Assert.False(Has(rooms, "ReceiptNumber", 71401));

            // the opening takes vouchers dated strictly before the from-date
            Assert.Equal(1300m, (decimal)Get("api/Report/getPrevRecandPayCash/2023-07-12") - before12);
            // Before 12 July, 1000 + 700 received less 400 paid on the 10th gives 1300; the contra
            // on the 15th and the August receipt fall after. Before 10 July the payment dated the
            // 10th is excluded as well, so the opening grows by 1700.
            Assert.Equal(1700m, (decimal)Get("api/Report/getPrevRecandPayCash/2023-07-10") - before10);
        }

        [Fact]
        public void CashBookBankBookAndLedgerTakeEveryFinancialYearOfTheRange()
        {
            // The range 25 March to 5 April 2024 crosses the 31 March year end, so these receipts
            // sit in two financial years and each report must join both.
            Receipt(71451, "28-03-2024", "8", "1", 110);
            Receipt(71452, "02-04-2024", "8", "1", 120);
            Receipt(71453, "03-04-2024", "8", "3", 130);
            var book = Get("api/Report/GetCashBookReceipts/2024-03-25,2024-04-05");
            Assert.True(Has(book, "ReceiptNumber", 71451) && Has(book, "ReceiptNumber", 71452));
            Assert.True(Has(Get("api/Report/getOnlyCashbook/2024-03-25,2024-04-05"), "ReceiptNumber", 71452));
            // Receipt 71453 is debited to account 3, and the bank book for code 1001-A-003 lists
            // it.
            Assert.True(Has(Get("api/Report/getOnlybankbook/2024-03-25,2024-04-05,1001-A-003"), "ReceiptNumber", 71453));
            // In a ledger, receipts credited to the sub-head are listed under PaymentNumber, the
            // side opposite to their voucher type, as the ledger test below also shows.
            var ledger = Post("api/Report/PostLedgerData", new { subgroupid = "8", FromDate = "2024-03-25", ToDate = "2024-04-05" });
            Assert.True(Has(ledger, "PaymentNumber", 71452) && Has(ledger, "PaymentNumber", 71453));
        }

        [Fact]
        public void CashBooksLedgerAndBankReconciliationTakeVouchersWhoseOtherSideIsMissing()
        {
            // the receipt's debit line and the payment's credit line carry another number; the contra's credit line is dated before the range
            Receipt(72402, "10-02-2023", "5", "1", 450, drNo: 72401);
            Payment(72412, "11-02-2023", "5", "1", 350, crNo: 72411);
            Contra(72421, new DateTime(2023, 2, 12), "2", "1", 250, crDate: new DateTime(2023, 1, 31));
            Contra(72431, new DateTime(2023, 2, 13), "1", "99", 150);  // 99 is no sub-head
            const string range = "2023-02-01,2023-02-28";

            // Each voucher lists with its full amount even though its other side cannot be matched
            // by number, date or account within the range.
            var book = Get("api/Report/GetCashBookReceipts/" + range);
            Assert.Equal(450m, (decimal)Row(book, "ReceiptNumber", 72402)["RecCreditAmount"]);
            Assert.Equal(350m, (decimal)Row(book, "PaymentNumber", 72412)["PayDebitAmount"]);
            Assert.Equal(250m, (decimal)Row(book, "ContraEntryNumber", 72421)["PayDebitAmount"]);
            Assert.Equal(150m, (decimal)Row(book, "ContraEntryNumber", 72431)["PayDebitAmount"]);
            // Both the room sub-head filter 1301-B-001 and the room-wise report list the room
            // receipt and the room payment, although neither has its other line.
            foreach (var rooms in new[] { Get("api/Report/getOnlymonthwise/" + range + ",1301-B-001"), Get("api/Report/getOnlyRoomwise/" + range) })
                Assert.True(Has(rooms, "ReceiptNumber", 72402) && Has(rooms, "PaymentNumber", 72412));
            Assert.Equal(350m, (decimal)Row(Get("api/Report/PostPaymentsCashBook/" + range), "PaymentNumber", 72412)["DebitAmount"]);
            // Contra 72421 credits account 2, so the reconciliation for code 1001-A-002 lists it
            // on the payment side under PaymentNumber, although its credit line is dated before
            // the range.
            Assert.Equal(250m, (decimal)Row(Get("api/Report/GetbankreconiliationDataPay/" + range + ",1001-A-002"), "PaymentNumber", 72421)["PayDebitAmount"]);
            Post("api/Report/PostLedgerData", new { subgroupid = "5", FromDate = "2023-02-01", ToDate = "2023-02-28" });  // leaves such lines out, as for every side
        }

        [Fact]
        public void CashBooksListEachLineOfAVoucherSplitOverHeads()
        {
            // Receipt 72501 credits 700 to account 8 and 300 to account 5 against one 1000 debit
            // to cash; the payment and contra below split their debit side the same way.
            Post("api/Receipt/PostReceipt", new
            {
                ReceiptDate = "06-03-2023", modeofpayment = "Cash", BranchId = 1,
                CreditList = new[] { ("8", 700m), ("5", 300m) }.Select(l => new { ReceiptNumber = 72501, CreditToAccountId = l.Item1, CreditAmount = l.Item2, ReceiptDate = "06-03-2023", VoucherType = "Receipt" }),
                DebitList = new[] { new { ReceiptNumber = 72501, DebitByAccountId = "1", DebitAmount = 1000m, ReceiptDate = "06-03-2023", VoucherType = "Receipt" } }
            });
            Post("api/Payment/PostPaymentData", new
            {
                PaymentDate = "07-03-2023", BranchId = 1,
                PaymentCreditList = new[] { new { PaymentNumber = 72511, CreditToAccountId = "1", CreditAmount = 400m, PaymentDate = "07-03-2023", VoucherType = "Payment" } },
                PaymentDebitList = new[] { ("9", 250m), ("5", 150m) }.Select(l => new { PaymentNumber = 72511, DebitByAccountId = l.Item1, DebitAmount = l.Item2, PaymentDate = "07-03-2023", VoucherType = "Payment" })
            });
            Post("api/JournalEntry/PostContraEntryData/", new
            {
                ContraEntryCreditList = new[] { new { ContraEntryNumber = 72522, CreditToAccountId = "1", CreditAmount = 500m, ContraEntryDate = new DateTime(2023, 3, 9), VoucherType = "Contra" } },
                ContraEntryDebitList = new[] { ("2", 200m), ("3", 300m) }.Select(l => new { ContraEntryNumber = 72522, DebitByAccountId = l.Item1, DebitAmount = l.Item2, ContraEntryDate = new DateTime(2023, 3, 9), VoucherType = "Contra" })
            });
            const string range = "2023-03-01,2023-03-31";
            // Picks the rows of one voucher number, formats each as account name and whole amount,
            // and sorts them, so the check holds in whatever order the report returns lines. A
            // split voucher must give one row per line.
            Func<JToken, string, int, string, string, string[]> lines = (rows, number, n, account, amount) =>
                rows.Where(r => (int?)r[number] == n).Select(r => $"{r[account]} {(decimal)r[amount]:0}").OrderBy(l => l).ToArray();

            var book = Get("api/Report/GetCashBookReceipts/" + range);
            Assert.Equal(new[] { "General Donations 700", "Room 101 300" }, lines(book, "ReceiptNumber", 72501, "RecCreditToAccountName", "RecCreditAmount"));
            Assert.Equal(new[] { "Room 101 150", "Staff Salary 250" }, lines(book, "PaymentNumber", 72511, "PayDebitByAccountName", "PayDebitAmount"));
            // The 500 contra out of cash lists its two receiving banks as separate payment-side
            // rows of 200 and 300.
            Assert.Equal(new[] { "Federal Bank 200", "ICICI Bank 300" }, lines(book, "ContraEntryNumber", 72522, "PayDebitByAccountName", "PayDebitAmount"));
            // Room reports keep only the room line of each split voucher: 300 of the receipt and
            // 150 of the payment.
            var rooms = Get("api/Report/getOnlyRoomwise/" + range);
            Assert.Equal(new[] { "Room 101 300" }, lines(rooms, "ReceiptNumber", 72501, "RecCreditToAccountName", "RecCreditAmount"));
            Assert.Equal(new[] { "Room 101 150" }, lines(rooms, "PaymentNumber", 72511, "PayDebitByAccountName", "PayDebitAmount"));
            var head = Get("api/Report/getOnlymonthwise/" + range + ",1301-B-001");
            Assert.Equal(new[] { "Room 101 300" }, lines(head, "ReceiptNumber", 72501, "RecCreditToAccountName", "RecCreditAmount"));
            Assert.Equal(new[] { "Room 101 150" }, lines(head, "PaymentNumber", 72511, "PayDebitByAccountName", "PayDebitAmount"));
            Assert.Equal(new[] { "Room 101 150", "Staff Salary 250" }, lines(Get("api/Report/PostPaymentsCashBook/" + range), "PaymentNumber", 72511, "DebitByAccountName", "DebitAmount"));
            // The room's ledger shows only the room's 300 share of receipt 72501, not the 1000
            // received in cash, and lists it under PaymentNumber.
            var ledger = Post("api/Report/PostLedgerData", new { subgroupid = "5", FromDate = "2023-03-01", ToDate = "2023-03-31" });
            Assert.Equal(300m, (decimal)Row(ledger, "PaymentNumber", 72501)["PayDebitAmount"]);
        }

        [Fact]
        public void BankBookListsTheBanksReceiptsPaymentsAndContras()
        {
            // Both openings for the bank are read before posting; the second endpoint reports the
            // figure checked here in its icicicalculatedValue field.
            decimal before = (decimal)Get("api/Report/getPrevRecandPayBank/2023-10-01,2023-10-31,1001-A-003");
            decimal beforeBooks = (decimal)Get("api/Report/getPrevRecandPayBankCashbook/2023-10-01")["icicicalculatedValue"];
            // The September vouchers on account 3 are 5000 received, 1200 paid, 800 moved from the
            // bank to cash and 250 moved from cash to the bank.
            Receipt(71501, "04-09-2023", "8", "3", 5000);
            Payment(71511, "12-09-2023", "9", "3", 1200);
            Contra(71521, new DateTime(2023, 9, 20), "3", "1", 800);
            Contra(71522, new DateTime(2023, 9, 25), "1", "3", 250);

            var book = Get("api/Report/getOnlybankbook/2023-09-01,2023-09-30,1001-A-003");
            Assert.Equal(5000m, (decimal)Row(book, "ReceiptNumber", 71501)["RecCreditAmount"]);
            Assert.Equal("General Donations", (string)Row(book, "ReceiptNumber", 71501)["RecCreditToAccountName"]);
            Assert.Equal(1200m, (decimal)Row(book, "PaymentNumber", 71511)["PayDebitAmount"]);
            // Both contras appear under PaymentNumber; the bank-to-cash one fills PayDebitAmount
            // and the cash-to-bank one fills RecCreditAmount.
            Assert.Equal(800m, (decimal)Row(book, "PaymentNumber", 71521)["PayDebitAmount"]);
            Assert.Equal(250m, (decimal)Row(book, "PaymentNumber", 71522)["RecCreditAmount"]);

            // The opening on 1 October grows by 5000 - 1200 - 800 + 250 = 3250, and both opening
            // endpoints agree.
            Assert.Equal(3250m, (decimal)Get("api/Report/getPrevRecandPayBank/2023-10-01,2023-10-31,1001-A-003") - before);
            Assert.Equal(3250m, (decimal)Get("api/Report/getPrevRecandPayBankCashbook/2023-10-01")["icicicalculatedValue"] - beforeBooks);
        }

        [Fact]
        public void BankBookShowsReceiptsCreditedToTheBankBesideThoseDebitedToIt()
        {
            // Receipt 71551 credits account 4 and debits cash, the reverse of 71552. The bank book
            // for 1001-A-004 lists it, with its amount in RecCreditAmount, beside the ordinary
            // receipt.
            Receipt(71551, "10-06-2024", "4", "1", 600);
            Receipt(71552, "20-06-2024", "8", "4", 900);
            var book = Get("api/Report/getOnlybankbook/2024-06-01,2024-06-30,1001-A-004");
            Assert.Equal(600m, (decimal)Row(book, "ReceiptNumber", 71551)["RecCreditAmount"]);
            Assert.True(Has(book, "ReceiptNumber", 71552));
        }

        [Fact]
        public void LedgerListsEveryVoucherLineOfTheSubHead()
        {
            // Sub-head 7's opening as of 1 October is read first so only the posted vouchers
            // count.
            decimal before = (decimal)Get("api/Report/getPrevRecandPayCashforledger/2023-10-01,7");
            // Payment 71611 credits sub-head 7 in September, before the range; the other three
            // vouchers fall in October.
            Payment(71611, "15-09-2023", "9", "7", 1000);
            Payment(71612, "03-10-2023", "7", "1", 900);
            Receipt(71601, "06-10-2023", "7", "1", 150);
            Journal(71621, "2023-10-20", "7", 2500, ("9", 2500));

            var ledger = (JArray)Post("api/Report/PostLedgerData", new { subgroupid = "7", FromDate = "2023-10-01", ToDate = "2023-10-31" });
            // A payment debiting the sub-head appears under ReceiptNumber, with the other account,
            // Cash, as RecCreditToAccountName. A receipt crediting it appears under PaymentNumber.
            // A journal crediting it sits on the ReceiptNumber side with VoucherType Journal.
            var paid = Row(ledger, "ReceiptNumber", 71612);
            Assert.Equal(900m, (decimal)paid["RecCreditAmount"]);
            Assert.Equal("Cash", (string)paid["RecCreditToAccountName"]);
            var received = Row(ledger, "PaymentNumber", 71601);
            Assert.Equal(150m, (decimal)received["PayDebitAmount"]);
            var journal = Row(ledger, "ReceiptNumber", 71621);
            Assert.Equal(2500m, (decimal)journal["RecCreditAmount"]);
            Assert.Equal("Journal", (string)journal["VoucherType"]);
            Assert.False(Has(ledger, "ReceiptNumber", 71611));
            // Rows come ordered payment, receipt, journal, checked by array position.
            Assert.True(ledger.IndexOf(paid) < ledger.IndexOf(received) && ledger.IndexOf(received) < ledger.IndexOf(journal));

            // Only 71611 lies before 1 October, and its 1000 credit to the sub-head lowers the
            // opening by 1000.
            Assert.Equal(-1000m, (decimal)Get("api/Report/getPrevRecandPayCashforledger/2023-10-01,7") - before);
            // The ledger picker lists minor group code 1121-2-01, the group of the code
            // 1121-2-01-001 that sub-head 7's journal credit lands on in the trial balance test.
            Assert.True(Has(Get("api/Report/GetLedgersfromMinorgroups"), "MinorGroupCode", "1121-2-01"));
        }

        [Fact]
        public void LedgerWithoutVouchersInTheRangeGivesOneRowWithTheBalances()
        {
            // With no vouchers in May 2019 the ledger still returns a single row, with null
            // voucher fields and the opening balance, here 0.
            var ledger = Post("api/Report/PostLedgerData", new { subgroupid = "6", FromDate = "2019-05-01", ToDate = "2019-05-31" });
            var row = Assert.Single(ledger);
            Assert.Equal(JTokenType.Null, row["PaymentNumber"].Type);
            Assert.Equal(0m, (decimal)row["dropeningBalance"]);
        }

        [Fact]
        public void TrialBalancesSumTheYearsVouchersPerSubHead()
        {
            // The six reports are wrapped in a function so the same requests run once before and
            // once after posting. The delta helper subtracts the two runs by index, from 0 for
            // GetTrialBalance to 5 for TrialBalanceReports. financialyr 1 covers 1 April 2020 to
            // 31 March 2021, the span getTrialBalanceData is given here.
            Func<JToken[]> reports = () => new[]
            {
                Post("api/Report/GetTrialBalance", new { financialyr = 1 }),
                Post("api/Report/Getbs", new { financialyr = 1 }),
                Post("api/Report/GetAssetAndDep", new { financialyr = 1 }),
                GetWithBody("api/Report/getTrialBalanceData", new { fromdate = "2020-04-01", todate = "2021-03-31", financialyrstring = "2020-2021", branchId = 1 }),
                Get("api/Report/PostTrialBalance/1"),
                TrialBalanceReports("2020", "2021-03-31")
            };
            var before = reports();
            // Every voucher here belongs to year 2020-2021 except 71703, dated 2022, which no
            // delta may include.
            Receipt(71701, "10-06-2020", "8", "1", 1500);
            Receipt(71702, "12-06-2020", "5", "1", 350);
            Payment(71711, "15-06-2020", "9", "2", 600);
            Journal(71721, "2020-07-01", "7", 200, ("9", 200));
            Contra(71731, new DateTime(2020, 8, 1), "3", "4", 120);
            Contra(71732, new DateTime(2020, 8, 20), "3", "4", 80);
            Contra(71733, new DateTime(2020, 9, 1), "1", "2", 70);
            Receipt(71703, "10-06-2022", "5", "1", 90);
            var after = reports();
            Func<int, string, string, string, decimal> delta = (i, rows, code, field) => Amount(after[i], rows, code, field) - Amount(before[i], rows, code, field);
            const string subheads = "$..SubHeadList[*]";

            // The cash receipts 1500 + 350 = 1850 land in RecTotal, so this report counts debits
            // there and credits in PayTotal.
            Assert.Equal(1850m, delta(0, subheads, "1001-A-001", "RecTotal"));
            Assert.Equal(0m, delta(0, subheads, "1001-A-001", "PayTotal"));  // cash pays out by payments only
            // The 70 contra out of cash is counted apart in cashContraTotal, and on Federal as
            // RecTotal.
            Assert.Equal(70m, delta(0, subheads, "1001-A-001", "cashContraTotal"));
            Assert.Equal(600m, delta(0, subheads, "1001-A-002", "PayTotal"));
            Assert.Equal(70m, delta(0, subheads, "1001-A-002", "RecTotal"));
            // ICICI's PayTotal is the two contras out of it, 120 + 80 = 200, and IndusInd's
            // RecTotal is the same 200 received.
            Assert.Equal(200m, delta(0, subheads, "1001-A-003", "PayTotal"));
            Assert.Equal(200m, delta(0, subheads, "1001-A-004", "RecTotal"));
            // Salary's 800 is the 600 payment plus the 200 journal debit.
            Assert.Equal(800m, delta(0, subheads, "2002-1-01-001", "RecTotal"));
            Assert.Equal(200m, delta(0, subheads, "1121-2-01-001", "PayTotal"));
            Assert.Equal(1500m, delta(0, subheads, "2001-1-01-001", "PayTotal"));
            // After posting, GetRandP returns exactly the same JSON as GetTrialBalance for year 1.
            Assert.True(JToken.DeepEquals(after[0], Post("api/Report/GetRandP", new { financialyr = 1 })));

            Assert.Equal(1850m, delta(1, subheads, "1001-A-001", "RecTotal"));
            Assert.Equal(200m, delta(1, subheads, "1001-A-003", "PayTotal"));
            // The balance sheet leaves out the salary sub-head entirely while keeping the cash and
            // bank totals.
            Assert.DoesNotContain(after[1].SelectTokens(subheads), s => (string)s["SubHeadCode"] == "2002-1-01-001");
            // Room 101's 350 receipt shows as PayTotal on the asset report.
            Assert.Equal(350m, delta(2, subheads, "1301-B-001", "PayTotal"));

            // minor-head totals take the year's vouchers of the minor head's own sub-heads
            Func<int, string, string, decimal> minor = (i, code, field) => (decimal)Minor(after[i], code)[field] - (decimal)Minor(before[i], code)[field];
            // 1850 is the two receipts debited to cash, found the same in GetTrialBalance, Getbs
            // and getTrialBalanceData; room minor head 1301-B totals its sub-head's 350.
            Assert.Equal(new[] { 1850m, 1850m, 1850m }, new[] { 0, 1, 3 }.Select(i => minor(i, "1001-A", "recMinorTotal")));
            Assert.Equal(350m, minor(2, "1301-B", "payMinorTotal"));

            // contras of every day from fromdate to todate count
            Assert.Equal(200m, delta(3, subheads, "1001-A-003", "PayTotal"));
            Assert.Equal(200m, delta(3, subheads, "1001-A-004", "RecTotal"));
            Assert.Equal(1850m, delta(3, subheads, "1001-A-001", "RecTotal"));

            // PostTrialBalance returns a flat array of sub-head rows. Cash has 1850 debit and 70
            // credit from the contra, IndusInd has 200 debit from its contras, and salary has 800
            // debit.
            Assert.Equal(1850m, delta(4, "$[*]", "1001-A-001", "DebitAmount"));
            Assert.Equal(70m, delta(4, "$[*]", "1001-A-001", "CreditAmount"));
            Assert.Equal(200m, delta(4, "$[*]", "1001-A-004", "DebitAmount"));
            Assert.Equal(800m, delta(4, "$[*]", "2002-1-01-001", "DebitAmount"));

            // TrialBalanceReports puts the cash receipts under closingCredit and Federal's payment
            // under closingDebit, the opposite side to the Rec and Pay names of the other reports.
            Assert.Equal(1850m, delta(5, "$..Subhead[*]", "1001-A-001", "closingCredit"));
            Assert.Equal(600m, delta(5, "$..Subhead[*]", "1001-A-002", "closingDebit"));
            Assert.Equal(200m, delta(5, "$..Subhead[*]", "1001-A-004", "closingCredit"));
        }

        [Fact]
        public void TrialBalanceOpeningComesFromTheVouchersBeforeTheYear()
        {
            // Taken before posting only for the PayTotal difference; the opening checks below
            // compare absolute values.
            var before = Post("api/Report/GetTrialBalance", new { financialyr = 1 });
            // 71751 falls on 31 March 2020, the last day before year 1, so its 300 lands in the
            // openings; 71752, on 1 April 2020, lands in the year's PayTotal.
            Payment(71751, "31-03-2020", "9", "7", 300);
            Payment(71752, "01-04-2020", "9", "7", 50);
            Receipt(71753, "15-03-2021", "5", "4", 400);

            var year = Post("api/Report/GetTrialBalance", new { financialyr = 1 });
            const string subheads = "$..SubHeadList[*]";
            // The credit to sub-head 7 makes a 300 credit opening with no debit opening, and the
            // debit to salary makes a 300 debit opening.
            Assert.Equal(300m, Amount(year, subheads, "1121-2-01-001", "CrOpeningBalance"));
            Assert.Equal(0m, Amount(year, subheads, "1121-2-01-001", "DrOpeningBalance"));
            Assert.Equal(300m, Amount(year, subheads, "2002-1-01-001", "DrOpeningBalance"));
            Assert.Equal(50m, Amount(year, subheads, "1121-2-01-001", "PayTotal") - Amount(before, subheads, "1121-2-01-001", "PayTotal"));

            // every sub-head is listed with its opening balance, on the balance sheets too
            Assert.True(Amount(Post("api/Report/GetTrialBalance", new { financialyr = 2 }), subheads, "1001-A-004", "DrOpeningBalance") > 0);
            Assert.True(Amount(Post("api/Report/Getbs", new { financialyr = 2 }), subheads, "1001-A-004", "DrOpeningBalance") > 0);
            var data = GetWithBody("api/Report/getTrialBalanceData", new { fromdate = "2021-04-01", todate = "2022-03-31", financialyrstring = "2021-2022", branchId = 1 });
            Assert.True(Amount(data, subheads, "1001-A-004", "DrOpeningBalance") > 0);
            Assert.True(Amount(Post("api/Report/GetAssetAndDep", new { financialyr = 2 }), subheads, "1301-B-001", "CrOpeningBalance") > 0);
        }

        [Fact]
        public void TrialBalanceReportsBookThePeriodsVouchersToTheClosingColumns()
        {
            // 2025-2026: a year no other test books vouchers in
            Receipt(71761, "10-06-2025", "3", "9", 45);
            // Receipt 71761 credits account 3 by 45, and this payment debits it by 30.
            Payment(71762, "11-06-2025", "3", "7", 30);
            var year = TrialBalanceReports("2025", "2026-03-31");
            // In this report ICICI's 45 credit shows as closingDebit and its 30 debit as
            // closingCredit, while both openings read 0.
            Assert.Equal(new[] { 45m, 30m, 0m, 0m }, new[] { "closingDebit", "closingCredit", "openingDebit", "openingCredit" }.Select(f => Amount(year, "$..Subhead[*]", "1001-A-003", f)));
            // The major head with id 1 nets its closing columns, 45 - 30 = 15, as a debit total
            // and leaves the credit total null.
            var cashAndBank = year.Single(m => (int)m["majorheadid"] == 1);
            Assert.Equal(15m, (decimal)cashAndBank["totalminorheadclosingDebit"]);
            Assert.Equal(JTokenType.Null, cashAndBank["totalminorheadclosingCredit"].Type);
            // a to-date posted in the body ends the period
            Assert.Equal(0m, Amount(TrialBalanceReports("2025", "2026-03-31", new { todate = "2025-06-10" }), "$..Subhead[*]", "1001-A-003", "closingCredit"));
        }

        [Fact]
        public void ProfitAndLossBalanceSheetAndSummariesSumTheVouchersOfTheRange()
        {
            // online receipts book their accounts as MinorGroupMaster ids: 12 Donations, 7 Cash and Bank Accounts, 6 Sundry Creditors, 13 Salaries
            OnlineReceipt(71801, "17-11-2021", "12", "7", 500);
            OnlineReceipt(71802, "17-11-2021", "6", "13", 300);
            // regular vouchers book sub-head ids: 8 General Donations, 9 Staff Salary, 11 ICICI Bank, 7 Sundry Creditor
            Receipt(71803, "17-11-2021", "8", "11", 400);
            Payment(71804, "17-11-2021", "9", "7", 250);
            // A one-day range in year 2 covers all four vouchers, so each figure below is a sum of
            // them.
            var range = new { branchId = 1, financialyr = 2, fromdate = "2021-11-17", todate = "2021-11-17" };

            // Income minor head 2001-1-01 sums the 500 online donation and the 400 regular one,
            // giving 900; expenditure 2002-1-01 sums 300 and 250, giving 550.
            Assert.Equal(900m, (decimal)Minor(Post("api/Report/PostIncomesforProfitandLoss", range), "2001-1-01")["CreditBalance"]);
            Assert.Equal(550m, (decimal)Minor(Post("api/Report/PostExpenditureforProfitandLoss", range), "2002-1-01")["DebitBalance"]);
            var assets = Post("api/Report/PostNewAssetsBalanceSheet", range);
            // The online receipt's 500 lands under 1132-2 and the regular receipt's 400 under
            // 1132-2-3.
            Assert.Equal(new[] { 500m, 400m }, new[] { (decimal)Minor(assets, "1132-2")["DebitBalance"], (decimal)Minor(assets, "1132-2-3")["DebitBalance"] });
            var liabilities = Minor(Post("api/Report/PostNewEquityLiabilityBalanceSheet", range), "1121-2-01");
            // Sundry creditors take the 300 online credit plus the 250 payment credit, giving 550,
            // with DebitBalance null rather than 0.
            Assert.Equal(550m, (decimal)liabilities["CreditBalance"]);
            Assert.Equal(JTokenType.Null, liabilities["DebitBalance"].Type);

            // the summaries match sub-head codes, which only regular vouchers book
            var incomes = Minor(Post("api/Report/PostIncomesforSummary", range), "2001-1-01-001");
            // Only the regular 400 is reported under 2001-1-01-001, printed with up to two
            // decimals so the check ignores trailing zeros.
            Assert.Equal("General Donations 400", $"{incomes["MinorHead"]} {(decimal)incomes["CreditBalance"]:0.##}");
            var expenditure = Minor(Post("api/Report/PostExpenditureforSummary", range), "2002-1-01-001");
            Assert.Equal("Staff Salary 250", $"{expenditure["MinorHead"]} {(decimal)expenditure["DebitBalance"]:0.##}");
            // Getbsperiod returns JSON null for year 2.
            Assert.Null(Post("api/Report/Getbsperiod", new { financialyr = 2 }));
        }

        [Fact]
        public void AssetsBalanceSheetReadsMinorGroupBalancesForBranch27AndTheYear()
        {
            // No voucher is posted here, so the 25000 comes from data already stored. Branch 1
            // reads null for the same code, and year 5 leaves every major head without minor
            // heads.
            Assert.Equal(25000m, (decimal)Minor(Post("api/Report/PostAssetsBalanceSheet", new { branchId = 27, financialyr = 2 }), "1132-2-2")["CreditBalance"]);
            Assert.Equal(JTokenType.Null, Minor(Post("api/Report/PostAssetsBalanceSheet", new { branchId = 1, financialyr = 2 }), "1132-2-2")["CreditBalance"].Type);
            Assert.All(Post("api/Report/PostAssetsBalanceSheet", new { branchId = 27, financialyr = 5 }), major => Assert.Empty(major["MinorHeadList"]));
        }

        [Fact]
        public void BankReconciliationListsTheBanksVouchersAndTheChequesStillOpen()
        {
            // The reconciliation bank list includes 1132-2-3 and excludes 1132-2-1. The ID of row
            // 1132-2-2 is the BankId passed to the reconciliation reports below.
            var banks = Get("api/Report/PostBanksforReconcilRcpts");
            Assert.True(Has(banks, "MinorGroupCode", "1132-2-3"));
            Assert.False(Has(banks, "MinorGroupCode", "1132-2-1"));
            string bank = (string)Row(banks, "MinorGroupCode", "1132-2-2")["ID"];
            // The cheque vouchers on account 10 are two December receipts, a January receipt
            // outside the range, two December payments, and a receipt and a payment that are never
            // realised.
            Receipt(71901, "04-12-2023", "8", "10", 2000, "CHQ-71901");
            Receipt(71902, "08-12-2023", "8", "10", 800, "CHQ-71902");
            Receipt(71903, "09-01-2024", "8", "10", 100, "CHQ-71903");
            Payment(71911, "11-12-2023", "9", "10", 1500, "CHQ-71911");
            Payment(71912, "12-12-2023", "9", "10", 400, "CHQ-71912");
            Receipt(71905, "18-12-2023", "8", "10", 300, "CHQ-71905");  // never realised
            Payment(71914, "19-12-2023", "9", "10", 200, "CHQ-71914");
            // 71901 and 71911 realise in January, after the range; 71902 and 71912 realise within
            // December.
            Post("api/TransactionOfAccounts/PostUpdateReceiptData/", new { ReceiptNumber = 71901, RealisationDate = "05-01-2024" });
            Post("api/TransactionOfAccounts/PostUpdateReceiptData/", new { ReceiptNumber = 71902, RealisationDate = "10-12-2023" });
            Post("api/TransactionOfAccounts/PostUpdatePaymentData/", new { PaymentNumber = 71911, RealisationDate = "03-01-2024" });
            Post("api/TransactionOfAccounts/PostUpdatePaymentData/", new { PaymentNumber = 71912, RealisationDate = "13-12-2023" });

            // Lists the bank's December receipts whether realised or not, and leaves out the
            // January one.
            var receipts = Post("api/ReportOne/PostBankReconcilReceipts/", new { BankReconcilReceiptFDate = "01-12-2023", BankReconcilReceiptTDate = "31-12-2023", BankId = bank });
            Assert.Equal(2000m, (decimal)Row(receipts, "ReceiptNumber", 71901)["CreditAmount"]);
            Assert.True(Has(receipts, "ReceiptNumber", 71902));
            Assert.False(Has(receipts, "ReceiptNumber", 71903));
            // A December cheque counts as uncredited when it realises after the range end or
            // never. So 71901 and 71905 are listed, and 71902, realised on 10 December, is not.
            var uncredited = Post("api/ReportOne/PostReconcilUnCreditedCheques/", new { BankReconcilReceiptFDate = "01-12-2023", BankReconcilReceiptTDate = "31-12-2023", BankId = bank });
            Assert.Equal("CHQ-71901", (string)Row(uncredited, "ReceiptNumber", 71901)["ChequeNumber"]);
            Assert.False(Has(uncredited, "ReceiptNumber", 71902));
            Assert.True(Has(uncredited, "ReceiptNumber", 71905));
            var payments = Post("api/ReportOne/PostBankReconcilPayments/", new { BankReconcilPaymentFDate = "01-12-2023", BankReconcilPaymentTDate = "31-12-2023", BankId = bank });
            Assert.Equal(1500m, (decimal)Row(payments, "PaymentNumber", 71911)["DebitAmount"]);
            Assert.True(Has(payments, "PaymentNumber", 71912));
            // Payments follow the same rule: 71911, realised in January, and 71914, never
            // realised, stay open, while 71912, realised on 13 December, does not.
            var unpaid = Post("api/ReportOne/PostReconcilUnPayedCheques/", new { BankReconcilPaymentFDate = "01-12-2023", BankReconcilPaymentTDate = "31-12-2023", BankId = bank });
            Assert.True(Has(unpaid, "PaymentNumber", 71911));
            Assert.False(Has(unpaid, "PaymentNumber", 71912));
            Assert.True(Has(unpaid, "PaymentNumber", 71914));

            // Vouchers on account 2 for the other reconciliation pair: a receipt debited to it,
            // and a payment and a contra credited to it.
            Receipt(71904, "14-12-2023", "8", "2", 650);
            Payment(71913, "15-12-2023", "9", "2", 220);
            Contra(71921, new DateTime(2023, 12, 16), "2", "1", 130);
            Assert.Equal(650m, (decimal)Row(Get("api/Report/GetbankreconiliationDataRec/2023-12-01,2023-12-31,1001-A-002"), "ReceiptNumber", 71904)["RecCreditAmount"]);
            // The contra out of account 2 lists with the payments, under PaymentNumber.
            var paid = Get("api/Report/GetbankreconiliationDataPay/2023-12-01,2023-12-31,1001-A-002");
            Assert.Equal(220m, (decimal)Row(paid, "PaymentNumber", 71913)["PayDebitAmount"]);
            Assert.Equal(130m, (decimal)Row(paid, "PaymentNumber", 71921)["PayDebitAmount"]);
        }

        [Fact]
        public void JournalAndContraRegistersListCreditLinesThenDebitLines()
        {
            // Journal 72001 credits 1000 to account 7 and debits 600 to account 9 and 400 to
            // account 5.
            Journal(72001, "2023-11-10", "7", 1000, ("9", 600), ("5", 400));
            var journals = (JArray)Get("api/Report/GetJournalEntryDetails");
            // The register writes the credit line as one row and follows it with one row per debit
            // line whose JournalEntryNumber is blank, so debit rows are found by position after
            // the credit row.
            var at = journals.IndexOf(Row(journals, "JournalEntryNumber", 72001));
            Assert.Equal("Sundry Creditor", (string)journals[at]["Creditaccount"]);
            Assert.Equal(1000m, (decimal)journals[at]["Creditamount"]);
            Assert.Equal(new[] { "", "" }, journals.Skip(at + 1).Take(2).Select(r => (string)r["JournalEntryNumber"]));
            // Debit rows come in the order they were posted, 600 then 400.
            Assert.Equal(new[] { "Staff Salary:600", "Room 101:400" }, journals.Skip(at + 1).Take(2).Select(r => (string)r["Debitaccount"] + ":" + (int)(decimal)r["Debitamount"]));

            // One contra falls in November and one in December; the November register must list
            // only the first.
            Contra(72011, new DateTime(2023, 11, 5), "1", "2", 2000);
            Contra(72012, new DateTime(2023, 12, 5), "2", "1", 500);
            var contras = (JArray)Get("api/Report/GetContraEntryDetails/2023-11-01,2023-11-30");
            // The contra's credit row carries the account and the date, and its debit row comes
            // right after it.
            var c = contras.IndexOf(Row(contras, "ContraEntryNumber", 72011));
            Assert.Equal("Cash", (string)contras[c]["Creditaccount"]);
            Assert.Equal(new DateTime(2023, 11, 5), (DateTime)contras[c]["ContraEntryDate"]);
            Assert.Equal("Federal Bank", (string)contras[c + 1]["Debitaccount"]);
            Assert.Equal(2000m, (decimal)contras[c + 1]["Debitamount"]);
            Assert.False(Has(contras, "ContraEntryNumber", 72012));
        }

        [Fact]
        public void SchedulesListMinorGroupsAndSundryCreditors()
        {
            // Schedule groups list 1132-2 and 1001-A but not 1132-2-2.
            var groups = Get("api/Report/GetMinorGroupsForSchedules");
            Assert.True(Has(groups, "MinorGroupCode", "1132-2") && Has(groups, "MinorGroupCode", "1001-A"));
            Assert.False(Has(groups, "MinorGroupCode", "1132-2-2"));
            // Only the payment credited to account 7 shows among sundry creditors, with its 750 as
            // CreditAmount; the payment credited to cash does not.
            Payment(72101, "20-11-2023", "9", "7", 750);
            Payment(72102, "21-11-2023", "9", "1", 60);
            var creditors = Get("api/Report/PostSundryCreditors");
            Assert.Equal(750m, (decimal)Row(creditors, "PaymentNumber", 72101)["CreditAmount"]);
            Assert.False(Has(creditors, "PaymentNumber", 72102));
        }

        [Fact]
        public void RoomAdmissionOccupiesTheRoomUntilItIsMadeVacant()
        {
            // The admission takes the room's sub-head id 6 and answers succ. The stored admission
            // shows that room's name and code 1301-B-002 and is not vacant.
            Assert.Equal("succ", (string)Post("api/Report/saveRoomData", new { applicationNumber = "ADM-72201", applicantName = "Lakshmi Amma", RoomSubHeadCode = "6", age = "71" }));
            var admission = Get("api/Report/GetadmissionRecData/ADM-72201");
            Assert.Equal("Room 102", (string)admission["RoomName"]);
            Assert.Equal("1301-B-002", (string)admission["RoomSubHeadCode"]);
            Assert.False((bool)admission["IsVacent"]);
            // The admission Id is what occupiedRooms, the history search and makeVacant work with.
            int id = (int)admission["Id"];
            // roomAvailabilty answers no while the room has an admission that is not vacant.
            Assert.Equal("no", (string)Get("api/Report/roomAvailabilty/6"));
            Assert.True(Has(Get("api/Report/occupiedRooms"), "Id", id));
            // A history window from yesterday to tomorrow includes the new admission, and a window
            // ending two days ago does not, so the admission is dated today.
            Assert.True(Has(Get("api/Report/searchRoomHistory/" + Day(-1) + "," + Day(1)), "Id", id));
            Assert.False(Has(Get("api/Report/searchRoomHistory/" + Day(-3) + "," + Day(-2)), "Id", id));

            // makeVacant answers yes for a known admission, after which the room is available and
            // the admission leaves occupiedRooms.
            Assert.Equal("yes", (string)Get("api/Report/makeVacant/" + id));
            Assert.Equal("yes", (string)Get("api/Report/roomAvailabilty/6"));
            Assert.False(Has(Get("api/Report/occupiedRooms"), "Id", id));
        }

        [Fact]
        public void RoomAdmissionDoesNotGuardAgainstDoubleBookingAndVacatesOnlyKnownAdmissions()
        {
            // An Id with no admission answers no.
            Assert.Equal("no", (string)Get("api/Report/makeVacant/987654"));
            // Both admissions to room 5 are stored, and the room stays unavailable until each is
            // made vacant.
            Post("api/Report/saveRoomData", new { applicationNumber = "ADM-72251", applicantName = "First", RoomSubHeadCode = "5" });
            Post("api/Report/saveRoomData", new { applicationNumber = "ADM-72252", applicantName = "Second", RoomSubHeadCode = "5" });
            Get("api/Report/makeVacant/" + (int)Get("api/Report/GetadmissionRecData/ADM-72251")["Id"]);
            // After only the first admission is vacated the room still reads unavailable, because
            // the second remains.
            Assert.Equal("no", (string)Get("api/Report/roomAvailabilty/5"));
            Get("api/Report/makeVacant/" + (int)Get("api/Report/GetadmissionRecData/ADM-72252")["Id"]);
            Assert.Equal("yes", (string)Get("api/Report/roomAvailabilty/5"));
        }
    }
}
