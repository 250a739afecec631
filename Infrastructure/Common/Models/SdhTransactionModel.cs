using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A transaction: a sale, payment, expense or levy.
    /// </summary>
    public class SdhTransactionModel
    {
        public int TransactionID;
        public int ProductID;
        public int PackageID;
        public int LevyID;
        public int PaymentTypeID;
        public int ExpenseTypeID;
        public int ReservationID;
        public int OriginalReservationID;
        public int AccountID;
        public int ContactID;
        public decimal UnitPrice;
        public decimal Amount;
        public DateTime DateEffective;
        public DateTime DateCreated;
        public DateTime BankDate;
        public bool IsQoute;
    }
}
