using Infrastructure.Common.Models;
using System.Collections.Generic;
using System;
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
        public static Task LogDocketPrint(int pPosTabID, string pTableName, decimal pBalanceDue, int pActiveUserID, int pSupervisorID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Counts one more print of the docket of a table.
        /// </summary>
        public static Task UpdateDocketPrintCount(int pPosTabID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Prints the docket of a table: its transactions, on the terminal's docket printer.
        /// </summary>
        public Task PrintDocket(List<SdhTransactionModel> pTransactions, SdhTerminalModel pTerminal, string pTableName, bool pReprint, string pUserName, string pRoomName, int pReservationID, long pSiteID)
        {
            throw new NotImplementedException();
        }
    }
}
