using System;
using System.Data;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// The closing of the stock of the storage areas at a day end.
    /// </summary>
    public class StockClose
    {
        /// <summary>
        /// Closes the stock of the day end pReconID: a closing list, the balance and cost of each
        /// product in each storage area, and the layers of stock on hand as they stand.
        /// </summary>
        public static async Task CloseStock(int pUserID, int pReconID)
        {
            int lListID = await SdlSequence.GetNextValue("SdClosingStockList");
            await SdhQuery.Execute("INSERT INTO SdClosingStockList (ClosingStockListID,SalesReconID,UserID,DateCreated) VALUES (@ListID,@ReconID,@UserID,GETDATE())",
                "@ListID", lListID, "@ReconID", pReconID, "@UserID", DBUtils.SQLSetIdParm(pUserID));
            foreach (DataRow lRow in (await SdhQuery.Rows("SELECT ProductID,StorageAreaID,SUM(BalanceAvail),SUM(BalanceAvail * ISNULL(UnitCost,0)) FROM SdlGoodsOnHand WITH (NOLOCK) GROUP BY ProductID,StorageAreaID ORDER BY ProductID,StorageAreaID")).Rows)
            {
                await SdhQuery.Execute("INSERT INTO SdClosingStock (ClosingStockID,ClosingStockListID,DayEndID,ProductID,StorageAreaID,Units,CostValue) VALUES (@ID,@ListID,@ReconID,@ProductID,@AreaID,@Units,@Cost)",
                    "@ID", await SdlSequence.GetNextValue("SdClosingStock"), "@ListID", lListID, "@ReconID", pReconID, "@ProductID", DBUtils.SQLObjectGetId(lRow[0]), "@AreaID", DBUtils.SQLObjectGetId(lRow[1]),
                    "@Units", DBUtils.SQLObjectGetDecimal(lRow[2]), "@Cost", DBUtils.SQLObjectGetDecimal(lRow[3]));
            }
            await SdhQuery.Execute("INSERT INTO SdClosingStockOnHandData (ClosingStockDataID,ClosingStockListID,ProductID,StorageAreaID,BalanceAvail,UnitCost,DateTimeReceived) " +
                "SELECT GoodsOnHandID,@ListID,ProductID,StorageAreaID,BalanceAvail,UnitCost,DateTimeReceived FROM SdlGoodsOnHand", "@ListID", lListID);
        }

        /// <summary>
        /// The date of the last stock close, SqlDateTime.MinValue when the stock was never closed.
        /// </summary>
        public static async Task<DateTime> GetLastStockCloseDate()
        {
            return DBUtils.SQLObjectGetDateTime(await SdhQuery.Scalar("SELECT MAX(DateCreated) FROM SdClosingStockList WITH (NOLOCK)"));
        }
    }
}
