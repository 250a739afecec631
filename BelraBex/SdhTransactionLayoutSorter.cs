using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Sorts the display lines of an invoice.
    /// </summary>
    public class SdhTransactionLayoutSorter
    {
        /// <summary>
        /// Sorts pTransactions in place.
        /// </summary>
        public void DoSorting(ref List<sTransDispInfo> pTransactions)
        {
            // By the day of each line's first transaction, then charges before payments and
            // expenses, then in the order the transactions were made.
            pTransactions.Sort((A, B) =>
            {
                SdhTransactionModel lA = first(A), lB = first(B);
                int lResult = lA.DateEffective.Date.CompareTo(lB.DateEffective.Date);
                if (lResult == 0) lResult = kind(lA).CompareTo(kind(lB));
                return lResult != 0 ? lResult : lA.TransactionID.CompareTo(lB.TransactionID);
            });
        }

        private static SdhTransactionModel first(sTransDispInfo pLine)
        {
            return pLine.mTransacts != null && pLine.mTransacts.Count > 0 ? pLine.mTransacts[0] : new SdhTransactionModel();
        }

        private static int kind(SdhTransactionModel pTran)
        {
            return pTran.PaymentTypeID > 0 ? 2 : pTran.ExpenseTypeID > 0 ? 1 : 0;
        }
    }
}
