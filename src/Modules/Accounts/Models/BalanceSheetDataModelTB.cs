/*
 * Models trial balance data as three nested levels: a major head holds minor heads, and each minor
 * head holds subheads. Each level carries debit and credit totals or balances, and opening and
 * closing debit and credit figures. The major and minor levels each have two list properties of
 * the same element type. Only MinorHeadList and SubHeadList start as empty lists, while MinorHead
 * and Subhead stay null until set. The major head also carries the date range, financial year
 * string, branch id and major head id the figures cover.
 */
using System;
using System.Collections.Generic;

namespace BILLING.API.Modules.Accounts.Models
{
    public class TrialBalanceData
    {
        public string Code { get; set; }
        public string MajoHead { get; set; }
        /// <summary>
        /// Initialized to an empty list, so callers can add minor heads without a null check.
        /// </summary>
        public List<MinorheadListDataTB> MinorHeadList { get; set; } = new List<MinorheadListDataTB>();
        public decimal? CrMajorTotal { get; set; }
        public decimal? DrMajorTotal { get; set; }
        public DateTime? fromdate { get; set; }
        public DateTime? todate { get; set; }
        public string financialyrstring { get; set; }
        public int branchId { get; set; }
        public int majorheadid { get; set; }
        public string MajorHeadName { get; set; }
        /// <summary>
        /// Unlike MinorHeadList, this has no initializer and is null until assigned.
        /// </summary>
        public List<MinorheadListDataTB> MinorHead { get; set; }
        public decimal? totalminorheadopeningDebit { get; set; }
        public decimal? totalminorheadopeningCredit { get; set; }
        public decimal? totalminorheadclosingDebit { get; set; }
        public decimal? totalminorheadclosingCredit { get; set; }
    }
    public class MinorheadListDataTB
    {
        /// <summary>
        /// Starts empty, so subheads can be added straight away.
        /// </summary>
        public List<SubheadListDataTB> SubHeadList { get; set; } = new List<SubheadListDataTB>();
        public string Name { get; set; }
        public string MinorHeadCode { get; set; }
        public string MinorHead { get; set; }
        public decimal? CrMinorTotal { get; set; }
        public decimal? DrMinorTotal { get; set; }
        /// <summary>
        /// recMinorTotal and payMinorTotal have internal setters, so only code inside this assembly
        /// can assign them.
        /// </summary>
        public decimal? recMinorTotal { get; internal set; }
        public decimal? payMinorTotal { get; internal set; }
        public int Id { get; set; }
        public string MinorHeadName { get; set; }
        public string MinoreadCode { get; set; }
        /// <summary>
        /// Has no initializer, so it is null until set, unlike SubHeadList.
        /// </summary>
        public List<SubheadListDataTB> Subhead { get; set; }
        public decimal? totalsubheadopeningDebit { get; set; }
        public decimal? totalsubheadopeningCredit { get; set; }
        public decimal? totalsubheadclosingDebit { get; set; }
        public decimal? totalsubheadclosingCredit { get; set; }
    }

    public class SubheadListDataTB
    {
        public string Name { get; set; }
        public string SubHeadCode { get; set; }
        public string SubHead { get; set; }
        public decimal? OpeningBalance { get; set; }
        public decimal? DebitBalance { get; set; }
        public decimal? CreditBalance { get; set; }
        public decimal? RecTotal { get; set; }
        public decimal? PayTotal { get; set; }
        /// <summary>
        /// These three balances have internal setters, so only code in this assembly can assign
        /// them.
        /// </summary>
        public decimal? CrOpeningBalance { get; internal set; }
        public decimal? DrOpeningBalance { get; internal set; }
        public decimal? cashContraTotal { get; internal set; }
        public int Id { get; set; }
        public string SubHeadName { get; set; }
        public decimal? openingDebit { get; set; }
        public decimal? openingCredit { get; set; }
        public decimal? closingDebit { get; set; }
        public decimal? closingCredit { get; set; }
    }
}
