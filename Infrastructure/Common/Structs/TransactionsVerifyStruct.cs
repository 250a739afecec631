/*
 * Holds a date range and three flags as auto-properties; a default instance has both dates at
 * DateTime.MinValue and every flag false.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// What the transaction verification list shows.
    /// </summary>
    public struct TransactionsVerifyStruct
    {
        public DateTime pEndDate { get; set; }
        public bool pExpenses { get; set; }
        public bool pPayments { get; set; }
        public DateTime pStartDate { get; set; }
        public bool pVerifyZeroValueAccom { get; set; }
    }
}
