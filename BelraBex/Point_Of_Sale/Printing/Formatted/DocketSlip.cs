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
            await SdhQuery.Execute("INSERT INTO SdPosTabDocketPrints (PosTabID,TableName,BalanceDue,UserID,SupervisorID,DatePrinted) VALUES (@PosTabID,@TableName,@BalanceDue,@UserID,@SupervisorID,@DatePrinted)",
                "@PosTabID", pPosTabID, "@TableName", pTableName ?? "", "@BalanceDue", pBalanceDue, "@UserID", pActiveUserID > 0 ? (object)pActiveUserID : DBNull.Value, "@SupervisorID", pSupervisorID > 0 ? (object)pSupervisorID : DBNull.Value, "@DatePrinted", Methods.GetCurrentDate());
        }

        /// <summary>
        /// Counts one more print of the docket of a table.
        /// </summary>
        public static async Task UpdateDocketPrintCount(int pPosTabID)
        {
            await SdhQuery.Execute("UPDATE SdPosTabs SET DocketPrintCount = ISNULL(DocketPrintCount, 0) + 1 WHERE POSTabID = @PosTabID", "@PosTabID", pPosTabID);
        }

        /// <summary>
        /// Prints the docket of a table: its transactions, on the terminal's docket printer. The
        /// docket goes into SlipQueue, where the printing service takes it.
        /// </summary>
        public async Task PrintDocket(List<SdhTransactionModel> pTransactions, SdhTerminalModel pTerminal, string pTableName, bool pReprint, string pUserName, string pRoomName, int pReservationID, long pSiteID)
        {
            int lQueueID = await SdlSequence.GetNextValue("SlipQueue");
            await SdhQuery.Execute("INSERT INTO SlipQueue (QueueID,PosTabID,POSTerminalID,SlipType,DateQueued,TransactionIDs,ReservationID,RoomName,IsCashDrawer,IsStandalone)" +
                " VALUES (@QueueID,@PosTabID,@POSTerminalID,@SlipType,@DateQueued,@TransactionIDs,@ReservationID,@RoomName,@IsCashDrawer,@IsStandalone)", "@QueueID", lQueueID, "@PosTabID", pTransactions.Select(T => T.PosTabID).FirstOrDefault(ID => ID > 0), "@POSTerminalID", pTerminal.TermNo, "@SlipType", (int)SlipTypes.Docket, "@DateQueued", Methods.GetCurrentDate(), "@TransactionIDs", string.Join(",", pTransactions.Select(T => T.TransactionID)), "@ReservationID", pReservationID > 0 ? (object)pReservationID : DBNull.Value, "@RoomName", pRoomName ?? "", "@IsCashDrawer", false, "@IsStandalone", false);
        }
    }
}
