/*
 * Writes goods-received note lines to SdlGoodsReceivedDetail and reads received and returned lines
 * back as DetailsStruct values, one order number at a time. Both loaders hand their SQL to the
 * shared private Load, which runs it once per order number and maps every row by column position.
 * Each SELECT must therefore return the same thirteen columns in the same order. The
 * returned-goods query supplies constants for the columns its table lacks, so one mapping serves
 * both.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The goods received into stock.
    /// </summary>
    public class GoodsReceived
    {
        /// <summary>
        /// The lines of a goods-received note.
        /// </summary>
        public class GoodsReceivedDetails
        {
            /// <summary>
            /// Saves the lines pDetails, each a new line.
            /// </summary>
            public static async Task Save(List<DetailsStruct> pDetails)
            {
                foreach (DetailsStruct lDetail in pDetails)
                {
                    // A GoodsID above zero is kept. Otherwise the next SdlSequence value for
                    // SdlGoodsReceivedDetail is fetched, and only in that case, because the
                    // conditional operator evaluates one branch. TaxPercentage and TotalUnits are
                    // converted to decimal for their parameters.
                    await SdhQuery.Execute("INSERT INTO SdlGoodsReceivedDetail (GoodsID,OrderNumber,ProductID,MeasurementID,UnitPrice,NumUnitsReceived,NumUnitsReturned,Discount,TaxPerc,GoodsOnHand,TotUnitsReceived) " +
                        "VALUES (@GoodsID,@OrderNumber,@ProductID,@MeasurementID,@UnitPrice,@Received,@Returned,@Discount,@TaxPerc,@OnHand,@TotUnits)",
                        "@GoodsID", lDetail.GoodsID > 0 ? lDetail.GoodsID : await SdlSequence.GetNextValue("SdlGoodsReceivedDetail"), "@OrderNumber", lDetail.OrderNumber, "@ProductID", DBUtils.SQLSetIdParm(lDetail.ProductID),
                        "@MeasurementID", lDetail.MeasurementID, "@UnitPrice", lDetail.UnitPrice, "@Received", lDetail.UnitsReceived, "@Returned", lDetail.UnitsReturned, "@Discount", lDetail.Discount,
                        "@TaxPerc", (decimal)lDetail.TaxPercentage, "@OnHand", lDetail.TotalGoodsOnHand, "@TotUnits", (decimal)lDetail.TotalUnits);
                }
            }

            /// <summary>
            /// The lines of the goods-received notes of the given order numbers.
            /// </summary>
            public static async Task<List<DetailsStruct>> LoadGoodsReceivedDetails(List<string> pOrderNumbers)
            {
                // The LEFT JOINs keep a detail line that has no matching header or product row. In
                // that case the received-date and general-expense columns come back null for the
                // DBUtils helpers to convert.
                return await Load("SELECT D.GoodsID,D.OrderNumber,D.ProductID,D.MeasurementID,D.UnitPrice,D.NumUnitsReceived,D.NumUnitsReturned,D.Discount,D.TaxPerc,D.GoodsOnHand,D.TotUnitsReceived,H.DateTimeReceived,P.IsGeneralExpense " +
                    "FROM SdlGoodsReceivedDetail D WITH (NOLOCK) LEFT JOIN SdlGoodsReceivedHeader H WITH (NOLOCK) ON H.OrderNumber=D.OrderNumber LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=D.ProductID WHERE D.OrderNumber=@OrderNumber ORDER BY D.GoodsID", pOrderNumbers);
            }
        }

        /// <summary>
        /// The lines of a goods-returned note.
        /// </summary>
        public class GoodsReturnedDetails
        {
            /// <summary>
            /// The lines of the goods-returned notes of the given order numbers.
            /// </summary>
            public static async Task<List<DetailsStruct>> LoadGoodsReturnedDetails(List<string> pOrderNumbers)
            {
                // Returned lines carry -1 as GoodsID, a null measurement, and zero for received
                // units, discount, goods on hand and total units. These fill the positions the
                // shared mapping reads.
                return await Load("SELECT -1,R.OrderNumber,R.ProductID,NULL,R.UnitPrice,0,R.NumUnitsReturned,0,R.TaxPerc,0,0,R.DateReturned,P.IsGeneralExpense " +
                    "FROM SdlGoodsReturnedDetail R WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=R.ProductID WHERE R.OrderNumber=@OrderNumber ORDER BY R.DateReturned", pOrderNumbers);
            }
        }

        private static async Task<List<DetailsStruct>> Load(string pSQL, List<string> pOrderNumbers)
        {
            List<DetailsStruct> lDetails = new List<DetailsStruct>();
            // A null list is treated as empty and yields an empty result. A repeated order number
            // is queried again, so its rows are added twice.
            foreach (string lOrderNumber in pOrderNumbers ?? new List<string>())
            {
                // One query runs per order number, so the results are grouped by order in input
                // order, and within each order they follow the SQL's ORDER BY.
                foreach (System.Data.DataRow lRow in (await SdhQuery.Rows(pSQL, "@OrderNumber", lOrderNumber)).Rows)
                {
                    // Columns are read by index 0 to 12, matching the SELECT lists. The int cast
                    // on column 10 truncates, so a stored total of 12.75 units loads as 12, and
                    // TaxPercentage goes back from decimal to double.
                    lDetails.Add(new DetailsStruct
                    {
                        GoodsID = DBUtils.SQLObjectGetId(lRow[0]),
                        OrderNumber = DBUtils.SQLObjectGetString(lRow[1]),
                        ProductID = DBUtils.SQLObjectGetId(lRow[2]),
                        MeasurementID = DBUtils.SQLGetObjectZeroId(lRow[3]),
                        UnitPrice = DBUtils.SQLObjectGetDecimal(lRow[4]),
                        UnitsReceived = DBUtils.SQLObjectGetDecimal(lRow[5]),
                        UnitsReturned = DBUtils.SQLObjectGetDecimal(lRow[6]),
                        Discount = DBUtils.SQLObjectGetDecimal(lRow[7]),
                        TaxPercentage = (double)DBUtils.SQLObjectGetDecimal(lRow[8]),
                        TotalGoodsOnHand = DBUtils.SQLObjectGetDecimal(lRow[9]),
                        TotalUnits = (int)DBUtils.SQLObjectGetDecimal(lRow[10]),
                        DateTimeRecieved = DBUtils.SQLObjectGetDateTime(lRow[11]),
                        IsGeneralExpense = DBUtils.SQLGetObjectBoolean(lRow[12])
                    });
                }
            }
            // The list is empty when no order number matched any row.
            return lDetails;
        }
    }
}
