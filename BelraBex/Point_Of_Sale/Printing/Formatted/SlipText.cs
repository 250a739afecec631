using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;

namespace BelraBex.Point_Of_Sale.Printing.Formatted
{
    /// <summary>
    /// The text of a slip: a heading and the lines of the transactions that it prints, with their
    /// total.
    /// </summary>
    public class SlipText
    {
        public const int Width = 40;

        private readonly StringBuilder mText = new StringBuilder();

        public decimal Total { get; private set; }
        public int LineCount { get; private set; }

        public SlipText(string pTitle)
        {
            mText.AppendLine(pTitle);
            mText.AppendLine(Methods.GetCurrentDate().ToString("yyyy-MM-dd HH:mm"));
            mText.AppendLine(new string('-', Width));
        }

        /// <summary>
        /// A line of text, cut to the width of the slip.
        /// </summary>
        public SlipText Line(string pText)
        {
            mText.AppendLine(pText.Length > Width ? pText.Substring(0, Width) : pText);
            return this;
        }

        /// <summary>
        /// A line with pLeft at the left and pAmount at the right.
        /// </summary>
        public SlipText Amount(string pLeft, decimal pAmount)
        {
            string lAmount = pAmount.ToString("0.00");
            string lLeft = pLeft.Length > Width - lAmount.Length - 1 ? pLeft.Substring(0, Width - lAmount.Length - 1) : pLeft;
            mText.AppendLine(lLeft.PadRight(Width - lAmount.Length) + lAmount);
            return this;
        }

        /// <summary>
        /// Adds a line for each transaction that pWhere (on SdTransactions T) selects: quantity, the
        /// product's name (else the payment type's, else the comment) and amount; the amounts make
        /// up Total.
        /// </summary>
        public async Task<SlipText> Transactions(string pWhere, Action<IDatabase> pParameters)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT T.Quantity,ISNULL(P.Name,ISNULL(PT.Name,ISNULL(T.PayoutReason,ISNULL(T.Comments,'')))),T.Amount FROM SdTransactions T WITH (NOLOCK)" +
                    " LEFT OUTER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID" +
                    " LEFT OUTER JOIN SdlPaymentTypes PT WITH (NOLOCK) ON PT.PaymentTypeID = T.PaymentTypeID" +
                    " WHERE " + pWhere + " ORDER BY T.TransactionID");
                pParameters?.Invoke(DB);
                using (DbDataReader lReader = await DB.ExecuteReader())
                {
                    while (await lReader.ReadAsync())
                    {
                        decimal lQuantity = await DB.SQLGetDecimal(lReader, 0);
                        decimal lAmount = await DB.SQLGetDecimal(lReader, 2);
                        Amount((lQuantity != 0 ? lQuantity.ToString("0.##") + " x " : "") + await DB.SQLGetString(lReader, 1), lAmount);
                        Total += lAmount;
                        LineCount++;
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// Adds a line for each payment type of the transactions that pWhere (on SdTransactions T)
        /// selects, with their sum; the sums make up Total.
        /// </summary>
        public async Task<SlipText> PaymentTotals(string pWhere, Action<IDatabase> pParameters)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT ISNULL(PT.Name,''),SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK)" +
                    " INNER JOIN SdlPaymentTypes PT WITH (NOLOCK) ON PT.PaymentTypeID = T.PaymentTypeID" +
                    " WHERE T.Cancel_TransactionID IS NULL AND " + pWhere + " GROUP BY PT.Name ORDER BY PT.Name");
                pParameters?.Invoke(DB);
                using (DbDataReader lReader = await DB.ExecuteReader())
                {
                    while (await lReader.ReadAsync())
                    {
                        decimal lAmount = await DB.SQLGetDecimal(lReader, 1);
                        Amount(await DB.SQLGetString(lReader, 0), lAmount);
                        Total += lAmount;
                        LineCount++;
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// The parameter list "@ID0,@ID1,.." of the IDs (NULL when there are none); AddIDs gives
        /// the values.
        /// </summary>
        public static string IDNames(List<int> pIDs)
        {
            var lNames = new List<string>();
            for (int i = 0; i < (pIDs?.Count ?? 0); i++)
            {
                lNames.Add("@ID" + i);
            }
            return lNames.Count > 0 ? string.Join(",", lNames) : "NULL";
        }

        public static void AddIDs(IDatabase pDB, List<int> pIDs)
        {
            for (int i = 0; i < (pIDs?.Count ?? 0); i++)
            {
                pDB.AddParameter("@ID" + i, DbType.Int32, pIDs[i]);
            }
        }

        /// <summary>
        /// The slip for pPrinterName.
        /// </summary>
        public SlipConstructorData ToSlip(SlipTypes pSlipType, string pPrinterName)
        {
            return new SlipConstructorData { SlipType = pSlipType, PrinterName = pPrinterName, PrintText = ToString() };
        }

        public override string ToString()
        {
            return mText.ToString();
        }
    }
}
