/*
 * Flattens the chart of accounts and the receipt, payment, journal and contra detail tables into
 * uniform in-memory row shapes for ReportController. Each static Select function loads whole
 * tables from a CpsEntities context with ToList and joins them in memory, and each readonly field
 * pairs one of these functions with a row type. Detail lines reach the account tree through a
 * composite key built by SubHeadKeys: receipts, payments and journals look accounts up by sub-head
 * code, contras by sub-head ID. Financial years are reduced to their starting calendar year, from
 * the Fy text or, for contras, from an April-start date.
 */
using Application.Bal.Interfaces;
using Application.Dal.DataModel;
using BILLING.API.Modules.Accounts.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Http;

namespace BILLING.API.Modules.Accounts
{
    public partial class ReportController : ApiController
    {
        /// <summary>
        /// Each field pairs a row shape with a static function that builds the full list of those
        /// rows from a CpsEntities context; each voucher family uses one row type for both its
        /// debit and credit sides.
        /// </summary>
        private readonly Repository<TbSubHead> _subhead = new Repository<TbSubHead>(SelectSubHeads);
        private readonly Repository<TbMinorGroup> _minor = new Repository<TbMinorGroup>(SelectMinorGroups);
        private readonly Repository<TbMajorGroup> _major = new Repository<TbMajorGroup>(SelectMajorGroups);
        private readonly Repository<TbReceiptLine> _receiptdebit = new Repository<TbReceiptLine>(SelectReceiptDebits);
        private readonly Repository<TbReceiptLine> _receiptcredit = new Repository<TbReceiptLine>(SelectReceiptCredits);
        private readonly Repository<TbPaymentLine> _paymentcredit = new Repository<TbPaymentLine>(SelectPaymentCredits);
        private readonly Repository<TbPaymentLine> _paymentdebit = new Repository<TbPaymentLine>(SelectPaymentDebits);
        private readonly Repository<TbJournalEntryLine> _journalentrycredit = new Repository<TbJournalEntryLine>(SelectJournalEntryCredits);
        private readonly Repository<TbJournalEntryLine> _journalentrydebit = new Repository<TbJournalEntryLine>(SelectJournalEntryDebits);
        private readonly Repository<TbContraEntryLine> _contraentrycredit = new Repository<TbContraEntryLine>(SelectContraEntryCredits);
        private readonly Repository<TbContraEntryLine> _contraentrydebit = new Repository<TbContraEntryLine>(SelectContraEntryDebits);

        /// <summary>
        /// A sub-head flattened with the ID of the minor group it belongs to, 0 when no minor group
        /// matches its code.
        /// </summary>
        private class TbSubHead
        {
            public int Id { get; set; }
            public int MinorGroupId { get; set; }
            public string SubHeadName { get; set; }
            public string SubHeadCode { get; set; }
        }

        private class TbMinorGroup
        {
            public int Id { get; set; }
            public int MajorGroupId { get; set; }
            public string GroupName { get; set; }
            public string GroupCode { get; set; }
        }

        private class TbMajorGroup
        {
            public int Id { get; set; }
            public string GroupName { get; set; }
        }

        /// <summary>
        /// One side of a receipt line: debit rows fill only DebitAmount and credit rows only
        /// CreditAmount; SubHeadId is the composite key from SubHeadKeys, not a sub-head ID, and
        /// FinancialYr is the start year.
        /// </summary>
        private class TbReceiptLine
        {
            public int? ReceiptNumber { get; set; }
            public string ReceiptDate { get; set; }
            public int FinancialYr { get; set; }
            public string SubHeadId { get; set; }
            public decimal? DebitAmount { get; set; }
            public decimal? CreditAmount { get; set; }
        }

        private class TbPaymentLine
        {
            public int? PaymentNumber { get; set; }
            public string PaymentDate { get; set; }
            public int FinancialYr { get; set; }
            public string SubHeadId { get; set; }
            public decimal? DebitAmount { get; set; }
            public decimal? CreditAmount { get; set; }
        }

        private class TbJournalEntryLine
        {
            public int? JournalEntryNumber { get; set; }
            public string JournalEntryDate { get; set; }
            public int FinancialYr { get; set; }
            public string SubHeadId { get; set; }
            public decimal? DebitAmount { get; set; }
            public decimal? CreditAmount { get; set; }
        }

        private class TbContraEntryLine
        {
            public int? ContraEntryNumber { get; set; }
            public string ContraEntryDate { get; set; }
            public int FinancialYr { get; set; }
            public string SubHeadId { get; set; }
            public decimal? DebitAmount { get; set; }
            public decimal? CreditAmount { get; set; }
        }

        /// <summary>
        /// Loads all minor groups once, then resolves each sub-head's minor group in memory by
        /// code; FirstOrDefault on the int IDs gives 0 when no code matches, and the first match
        /// wins on duplicate codes.
        /// </summary>
        private static List<TbSubHead> SelectSubHeads(CpsEntities db)
        {
            var minors = db.MinorGroupMasters.ToList();
            return db.SubHeadMasters.ToList().Select(s => new TbSubHead
            {
                Id = s.ID,
                MinorGroupId = minors.Where(m => m.MinorGroupCode == s.MinorHeadCode).Select(m => m.ID).FirstOrDefault(),
                SubHeadName = s.SubHead,
                SubHeadCode = s.SubHeadCode
            }).ToList();
        }

        /// <summary>
        /// Links each minor group to a major group by comparing the minor's ParentId with the
        /// major's MajorGroupCode, so ParentId holds a code, not an ID; no match gives 0.
        /// </summary>
        private static List<TbMinorGroup> SelectMinorGroups(CpsEntities db)
        {
            var majors = db.MajorGroupMasters.ToList();
            return db.MinorGroupMasters.ToList().Select(m => new TbMinorGroup
            {
                Id = m.ID,
                MajorGroupId = majors.Where(j => j.MajorGroupCode == m.ParentId).Select(j => j.ID).FirstOrDefault(),
                GroupName = m.MinorGroup,
                GroupCode = m.MinorGroupCode
            }).ToList();
        }

        private static List<TbMajorGroup> SelectMajorGroups(CpsEntities db)
        {
            return db.MajorGroupMasters.ToList().Select(j => new TbMajorGroup { Id = j.ID, GroupName = j.MajorGroup }).ToList();
        }

        /// <summary>
        /// Keys each receipt debit row by sub-head code; a DebitByAccountId that matches no
        /// sub-head with a complete minor and major chain gives a null SubHeadId.
        /// </summary>
        private static List<TbReceiptLine> SelectReceiptDebits(CpsEntities db)
        {
            var keys = SubHeadKeys(db, false);
            return db.ReceiptDebitDetails.ToList().Select(r => new TbReceiptLine
            {
                ReceiptNumber = r.ReceiptNumber,
                ReceiptDate = r.ReceiptDate,
                FinancialYr = StartYear(r.Fy),
                SubHeadId = SubHeadKey(keys, r.DebitByAccountId),
                DebitAmount = r.DebitAmount
            }).ToList();
        }

        private static List<TbReceiptLine> SelectReceiptCredits(CpsEntities db)
        {
            var keys = SubHeadKeys(db, false);
            return db.ReceiptCreditDetails.ToList().Select(r => new TbReceiptLine
            {
                ReceiptNumber = r.ReceiptNumber,
                ReceiptDate = r.ReceiptDate,
                FinancialYr = StartYear(r.Fy),
                SubHeadId = SubHeadKey(keys, r.CreditToAccountId),
                CreditAmount = r.CreditAmount
            }).ToList();
        }

        /// <summary>
        /// Payment lines follow the receipt pattern: account IDs are sub-head codes and the year
        /// comes from the Fy text.
        /// </summary>
        private static List<TbPaymentLine> SelectPaymentCredits(CpsEntities db)
        {
            var keys = SubHeadKeys(db, false);
            return db.PaymentCreditDetails.ToList().Select(p => new TbPaymentLine
            {
                PaymentNumber = p.PaymentNumber,
                PaymentDate = p.PaymentDate,
                FinancialYr = StartYear(p.Fy),
                SubHeadId = SubHeadKey(keys, p.CreditToAccountId),
                CreditAmount = p.CreditAmount
            }).ToList();
        }

        private static List<TbPaymentLine> SelectPaymentDebits(CpsEntities db)
        {
            var keys = SubHeadKeys(db, false);
            return db.PaymentDebitDetails.ToList().Select(p => new TbPaymentLine
            {
                PaymentNumber = p.PaymentNumber,
                PaymentDate = p.PaymentDate,
                FinancialYr = StartYear(p.Fy),
                SubHeadId = SubHeadKey(keys, p.DebitByAccountId),
                DebitAmount = p.DebitAmount
            }).ToList();
        }

        /// <summary>
        /// Journal rows read their year from the lowercase fy property; accounts are still looked
        /// up by sub-head code.
        /// </summary>
        private static List<TbJournalEntryLine> SelectJournalEntryCredits(CpsEntities db)
        {
            var keys = SubHeadKeys(db, false);
            return db.JournalEntryCreditDetails.ToList().Select(j => new TbJournalEntryLine
            {
                JournalEntryNumber = j.JournalEntryNumber,
                JournalEntryDate = j.JournalEntryDate,
                FinancialYr = StartYear(j.fy),
                SubHeadId = SubHeadKey(keys, j.CreditToAccountId),
                CreditAmount = j.CreditAmount
            }).ToList();
        }

        private static List<TbJournalEntryLine> SelectJournalEntryDebits(CpsEntities db)
        {
            var keys = SubHeadKeys(db, false);
            return db.JournalEntryDebitDetails.ToList().Select(j => new TbJournalEntryLine
            {
                JournalEntryNumber = j.JournalEntryNumber,
                JournalEntryDate = j.JournalEntryDate,
                FinancialYr = StartYear(j.fy),
                SubHeadId = SubHeadKey(keys, j.DebitByAccountId),
                DebitAmount = j.DebitAmount
            }).ToList();
        }

        /// <summary>
        /// Contra lines are keyed by sub-head ID, so CreditToAccountId must hold the ID as text,
        /// e.g. "42"; the year comes from the date with an April start, and the date is rewritten
        /// as yyyy-MM-dd in the invariant culture so the text is the same under any server culture.
        /// A null date gives null text and year 0.
        /// </summary>
        private static List<TbContraEntryLine> SelectContraEntryCredits(CpsEntities db)
        {
            var keys = SubHeadKeys(db, true);
            return db.ContraEntryCreditDetails.ToList().Select(c => new TbContraEntryLine
            {
                ContraEntryNumber = c.ContraEntryNumber,
                ContraEntryDate = c.ContraEntryDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                FinancialYr = StartYear(c.ContraEntryDate),
                SubHeadId = SubHeadKey(keys, c.CreditToAccountId),
                CreditAmount = c.CreditAmount
            }).ToList();
        }

        private static List<TbContraEntryLine> SelectContraEntryDebits(CpsEntities db)
        {
            var keys = SubHeadKeys(db, true);
            return db.ContraEntryDebitDetails.ToList().Select(c => new TbContraEntryLine
            {
                ContraEntryNumber = c.ContraEntryNumber,
                ContraEntryDate = c.ContraEntryDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                FinancialYr = StartYear(c.ContraEntryDate),
                SubHeadId = SubHeadKey(keys, c.DebitByAccountId),
                DebitAmount = c.DebitAmount
            }).ToList();
        }

        /// <summary>
        /// Maps an account reference to a composite key of major group ID, minor group ID and the
        /// sub-head ID left-padded to four digits, keyed by sub-head code or, with byId, by the
        /// sub-head ID as text. Example: major 3, minor 12, sub-head 7 gives "3" + "12" + "0007" =
        /// "3120007".
        /// </summary>
        private static Dictionary<string, string> SubHeadKeys(CpsEntities db, bool byId)
        {
            var majors = db.MajorGroupMasters.ToList();
            var minors = db.MinorGroupMasters.ToList();
            var keys = new Dictionary<string, string>();
            foreach (var s in db.SubHeadMasters.ToList())
            {
                // Sub-heads whose minor or major group cannot be found by code are skipped, so
                // their lines get no key.
                var minor = minors.FirstOrDefault(m => m.MinorGroupCode == s.MinorHeadCode);
                var major = minor == null ? null : majors.FirstOrDefault(j => j.MajorGroupCode == minor.ParentId);
                var account = byId ? s.ID.ToString() : s.SubHeadCode;
                // A null code is skipped, and on a duplicate the first sub-head read keeps the
                // entry, which avoids the exception Dictionary.Add throws for an existing key.
                if (major != null && account != null && !keys.ContainsKey(account))
                {
                    // PadLeft only pads: ID 12345 stays five digits.
                    keys.Add(account, major.ID.ToString() + minor.ID + s.ID.ToString().PadLeft(4, '0'));
                }
            }
            return keys;
        }

        /// <summary>
        /// Returns null for a null account or one not in the map; the null check comes first
        /// because TryGetValue throws on a null key.
        /// </summary>
        private static string SubHeadKey(Dictionary<string, string> keys, string account)
        {
            string key;
            return account != null && keys.TryGetValue(account, out key) ? key : null;
        }

        /// <summary>
        /// Takes the text before the first '-' as the year: "2023-24" and "2023" both give 2023,
        /// and null, empty or non-numeric text gives 0 because TryParse leaves 0 on failure.
        /// </summary>
        private static int StartYear(string fy)
        {
            int year;
            int.TryParse((fy ?? "").Split('-')[0], out year);
            return year;
        }

        /// <summary>
        /// Financial years start in April: 15 March 2024 gives 2023, 1 April 2024 gives 2024, and
        /// null gives 0.
        /// </summary>
        private static int StartYear(DateTime? date)
        {
            return date == null ? 0 : (date.Value.Month >= 4 ? date.Value.Year : date.Value.Year - 1);
        }

        /// <summary>
        /// Turns a four-digit year into 1 April of that year, e.g. "2023" into 2023-04-01; anything
        /// else is parsed with the en-IN culture, day before month, so "05/04/2024" is 5 April
        /// 2024. A null date throws at the Length check and unparsable text throws FormatException.
        /// </summary>
        private DateTime? NonFormatDate(string date)
        {
            int year;
            if (date.Length == 4 && int.TryParse(date, out year))
            {
                return new DateTime(year, 4, 1);
            }
            return DateTime.Parse(date, CultureInfo.CreateSpecificCulture("en-IN"));
        }

        private void remainingrecpts(CashbookReceipt cashbook)
        {
        }

        private void remainingpayment(CashbookPayment cashbook)
        {
        }

        private void remainingcontra(CashbookPayment cashbook)
        {
        }
    }
}
