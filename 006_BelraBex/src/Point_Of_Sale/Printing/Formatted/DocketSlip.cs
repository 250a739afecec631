using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Collections.Generic;
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex.Point_Of_Sale.Printing.Formatted
{
    /// <summary>
    /// Dockets (table bills): printing and the record of prints.
    /// </summary>
    public class DocketSlip
    {
        /// <summary>
        /// Records that the docket of a table was printed.
        /// </summary>
        public static async Task LogDocketPrint(int pPosTabID, string pTableName, decimal pBalanceDue, int pActiveUserID, int pSupervisorID)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("INSERT INTO SdPosTabDocketPrints (PosTabID,TableName,BalanceDue,UserID,SupervisorID,DatePrinted) VALUES (@PosTabID,@TableName,@BalanceDue,@UserID,@SupervisorID,@DatePrinted)");
                DB.AddParameter("@PosTabID", DbType.Int32, pPosTabID);
                DB.AddParameter("@TableName", DbType.String, pTableName ?? "");
                DB.AddParameter("@BalanceDue", DbType.Decimal, pBalanceDue);
                DB.AddParameter("@UserID", DbType.Int32, pActiveUserID > 0 ? (object)pActiveUserID : DBNull.Value);
                DB.AddParameter("@SupervisorID", DbType.Int32, pSupervisorID > 0 ? (object)pSupervisorID : DBNull.Value);
                DB.AddParameter("@DatePrinted", DbType.DateTime, Methods.GetCurrentDate());
                await DB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Counts one more print of the docket of a table.
        /// </summary>
        public static async Task UpdateDocketPrintCount(int pPosTabID)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("UPDATE SdPosTabs SET DocketPrintCount = ISNULL(DocketPrintCount, 0) + 1 WHERE POSTabID = @PosTabID");
                DB.AddParameter("@PosTabID", DbType.Int32, pPosTabID);
                await DB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Prints the docket of a table: its transactions, on the terminal's docket printer. The
        /// docket goes into SlipQueue, where the printing service takes it.
        /// </summary>
        public async Task PrintDocket(List<SdhTransactionModel> pTransactions, SdhTerminalModel pTerminal, string pTableName, bool pReprint, string pUserName, string pRoomName, int pReservationID, long pSiteID)
        {
            int lQueueID = await SdlSequence.GetNextValue("SlipQueue");
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("INSERT INTO SlipQueue (QueueID,PosTabID,POSTerminalID,SlipType,DateQueued,TransactionIDs,ReservationID,RoomName,IsCashDrawer,IsStandalone)" +
                    " VALUES (@QueueID,@PosTabID,@POSTerminalID,@SlipType,@DateQueued,@TransactionIDs,@ReservationID,@RoomName,@IsCashDrawer,@IsStandalone)");
                DB.AddParameter("@QueueID", DbType.Int32, lQueueID);
                DB.AddParameter("@PosTabID", DbType.Int32, pTransactions.Select(T => T.PosTabID).FirstOrDefault(ID => ID > 0));
                DB.AddParameter("@POSTerminalID", DbType.Int32, pTerminal.TermNo);
                DB.AddParameter("@SlipType", DbType.Int32, (int)SlipTypes.Docket);
                DB.AddParameter("@DateQueued", DbType.DateTime, Methods.GetCurrentDate());
                DB.AddParameter("@TransactionIDs", DbType.String, string.Join(",", pTransactions.Select(T => T.TransactionID)));
                DB.AddParameter("@ReservationID", DbType.Int32, pReservationID > 0 ? (object)pReservationID : DBNull.Value);
                DB.AddParameter("@RoomName", DbType.String, pRoomName ?? "");
                DB.AddParameter("@IsCashDrawer", DbType.Boolean, false);
                DB.AddParameter("@IsStandalone", DbType.Boolean, false);
                await DB.ExecuteNonQuery();
            }
        }
    }
}
