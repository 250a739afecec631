using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A closed day end of the point of sale and its totals.
    /// </summary>
    public class DayEndModel
    {
        public int No;
        public DateTime Date;
        public decimal DayEndTotal;
        public decimal TotalSales;
        public decimal TotalExpenses;
        public decimal TotalPayments;
    }
}
