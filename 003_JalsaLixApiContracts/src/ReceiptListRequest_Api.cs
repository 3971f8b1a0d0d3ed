/*
 * Collects paging, sorting and many optional filters for listing receipts: dates, price level,
 * user, Eod ids and numbers, clockin, customer, number parts, search values, status list, type,
 * orgin values, cash register and desk. It implements IOverridable_Api and carries override_pin
 * and override_user_id in the same object as the filters.
 */
using System;
using System.Collections.Generic;

namespace JalsaLix.ApiContracts
{
    public class ReceiptListRequest_Api : IOverridable_Api
    {
        public string override_pin { get; set; }
        public Guid? override_user_id { get; set; }

        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public string SortBy { get; set; }
        public bool SortDesc { get; set; }
        /// <summary>
        /// FromDate and ToDate are nullable DateTime values, and FromEodNr and ToEodNr are nullable
        /// ints, so each bound of each range can be given alone.
        /// </summary>
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public Guid? PriceLevelId { get; set; }
        public Guid? UserId { get; set; }
        public Guid? EodId { get; set; }
        public int? FromEodNr { get; set; }
        public int? ToEodNr { get; set; }
        public Guid? ClockinId { get; set; }
        public Guid? CustomerId { get; set; }
        /// <summary>
        /// These four bools start false on a new instance, so each option is off unless set.
        /// </summary>
        public bool PurchasesOnly { get; set; }
        public bool FinishedOnly { get; set; }
        /// <summary>
        /// NumberEodNr, NumberCrNr and NumberNr are three separate nullable number parts, while
        /// SearchGuid and SearchNumber are two more independent search inputs.
        /// </summary>
        public int? NumberEodNr { get; set; }
        public int? NumberCrNr { get; set; }
        public int? NumberNr { get; set; }
        public Guid? SearchGuid { get; set; }
        public int? SearchNumber { get; set; }
        /// <summary>
        /// StatusList starts null, so a reader must tell a null list apart from an empty one.
        /// </summary>
        public List<int> StatusList { get; set; }
        public int? Type { get; set; }
        public int? OrginType { get; set; }
        public int? OrginStatus { get; set; }
        public Guid? CrId { get; set; }
        public Guid? DeskId { get; set; }
        public bool CustomerIncPayments { get; set; }
        public bool IncludeDetail { get; set; }
    }
}
