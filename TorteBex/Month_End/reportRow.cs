using System;

namespace TorteBex.Month_End
{
    /// <summary>
    /// One row of the month-end income analysis: a folio or account with its summed amounts.
    /// </summary>
    public struct reportRow
    {
        public int reservationID;
        public int accountID;
        public DateTime arrive;
        public DateTime depart;
        public string guest;
        public string account;
        public string description;
        public decimal sales;
        public decimal levies;
        public decimal canFee;
        public decimal expenses;
        public decimal GP;
    }
}
