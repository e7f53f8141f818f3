/*
 * Holds one employee's punches: three in and out pairs kept as strings, with an optional
 * last-update time.
 */
namespace Application.Dal.DataModel
{
    using System;

    public partial class InOutData
    {
        public int Id { get; set; }
        public string EmpId { get; set; }
        public string EmpName { get; set; }
        /// <summary>
        /// Each value is an independent string; nothing here checks that an out follows its in.
        /// </summary>
        public string InOne { get; set; }
        public string OutOne { get; set; }
        public string InTwo { get; set; }
        public string OutTwo { get; set; }
        public string InThree { get; set; }
        public string OutThree { get; set; }
        public DateTime? LastUpdate { get; set; }
    }
}
