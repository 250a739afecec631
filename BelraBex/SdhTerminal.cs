/*
 * Reads point-of-sale terminal data and checks that terminals are fully set up, running every
 * query through the SdhQuery helpers. Load hands readTerminal to SdhQuery.First as its row mapper,
 * so readTerminal must follow the column order of Load's SELECT. The two check methods block on
 * .Result instead of awaiting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The point-of-sale terminals.
    /// </summary>
    public class SdhTerminal
    {
        /// <summary>
        /// The terminal pTerminalID (its TerminalNo); a terminal with no row has no printer.
        /// </summary>
        public static Task<SdhTerminalModel> Load(int pTerminalID)
        {
            // Every table read in this class uses the NOLOCK hint, so it does not wait on locks
            // held by writers. The third argument is a prefilled model with the requested number
            // and an empty description and printer. readTerminal maps a matching row by column
            // position, so the SELECT order TerminalNo, Description, RevGroup, Printer must stay
            // in step with it.
            return SdhQuery.First("SELECT TerminalNo,Description,RevGroup,Printer FROM SdPOSTerminals WITH (NOLOCK) WHERE TerminalNo = @TerminalNo", readTerminal,
                new SdhTerminalModel { TermNo = pTerminalID, Description = "", Printer = "" }, "@TerminalNo", pTerminalID);
        }

        /// <summary>
        /// Whether some terminal sells the product type pProductTypeID from the storage area
        /// pStorageAreaID.
        /// </summary>
        public static bool IsCategoryAndStorageLinkedToTerminal(int pProductTypeID, int pStorageAreaID)
        {
            // Any count above zero means the pair is linked. The product type is compared with the
            // CategoryID column.
            return Convert.ToInt32(SdhQuery.Scalar("SELECT COUNT(*) FROM SxCategoryStorageArea WITH (NOLOCK) WHERE CategoryID = @CategoryID AND StorageAreaID = @StorageAreaID",
                "@CategoryID", pProductTypeID, "@StorageAreaID", pStorageAreaID).Result) > 0;
        }

        /// <summary>
        /// The point-of-sale revenue centres.
        /// </summary>
        public static Task<List<PosRevenueStruct>> LoadPOSRevenues()
        {
            // The POS filter is a literal built by DatabaseHandler.SQLBoolean rather than a
            // parameter. The mapper reads the six columns by position in SELECT order, and rows
            // come back sorted by name.
            return SdhQuery.Items("SELECT POSRevenueID,Name,IsActive,POS,Accomodation,Conference FROM SdlPOSRevenueCentres WITH (NOLOCK) WHERE POS = " + DatabaseHandler.SQLBoolean(true) + " ORDER BY Name",
                async (DB, lReader) => new PosRevenueStruct
                {
                    PosRevenueID = await DB.SQLGetId(lReader, 0),
                    Name = await DB.SQLGetString(lReader, 1),
                    IsActive = await DB.SQLGetBoolean(lReader, 2),
                    POS = await DB.SQLGetBoolean(lReader, 3),
                    Accomodation = await DB.SQLGetBoolean(lReader, 4),
                    Conference = await DB.SQLGetBoolean(lReader, 5)
                });
        }

        /// <summary>
        /// Whether the terminals of the run pReconID of the kind pAccountingType have revenue
        /// centres; pMessage tells which do not.
        /// </summary>
        public static bool TerminalsHasRevenueCentre(ReportAccountingType pAccountingType, int pReconID, ref string pMessage, int pTerminalID)
        {
            // Picks which run column of SdTransactions is compared with pReconID. Month-end runs
            // use MonthEndID and accounting exports use the export ID column. Every other kind
            // falls back to SalesReconID.
            string lRunColumn = pAccountingType == ReportAccountingType.MonthEnd ? "MonthEndID" : pAccountingType == ReportAccountingType.AccountingExport ? "Pastel_ExportID" : "SalesReconID";
            // Because of the left outer join, a terminal with no row in SdPOSTerminals counts as
            // missing, as does one whose RevGroup is null or empty. The terminal filter is
            // appended only for a positive pTerminalID, though the parameter is always passed.
            // DISTINCT lists each terminal once.
            List<string> lMissing = SdhQuery.Items("SELECT DISTINCT T.TerminalID FROM SdTransactions T WITH (NOLOCK) LEFT OUTER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON PTS.TerminalNo = T.TerminalID" +
                " WHERE T.TerminalID IS NOT NULL AND T." + lRunColumn + " = @ReconID AND (PTS.RevGroup IS NULL OR PTS.RevGroup = '')" + (pTerminalID > 0 ? " AND T.TerminalID = @TerminalID" : ""),
                async (DB, lReader) => (await DB.SQLGetId(lReader, 0)).ToString(), "@ReconID", pReconID, "@TerminalID", pTerminalID).Result;
            // pMessage is written only when something is missing. Otherwise the caller's value is
            // left as it was.
            if (lMissing.Count > 0)
            {
                pMessage = "Terminals without a revenue centre: " + string.Join(", ", lMissing);
            }
            // An empty result counts as success, and that includes a run with no transactions at
            // all.
            return lMissing.Count == 0;
        }

        /// <summary>
        /// A terminal from a reader of TerminalNo, Description, RevGroup, Printer.
        /// </summary>
        internal static async Task<SdhTerminalModel> readTerminal(IDatabase pDB, DbDataReader pReader)
        {
            // RevGroup is read as a string and then parsed, so an empty or non-numeric value
            // leaves lRevGroup at 0. For example, "" gives 0 and "12" gives 12.
            int.TryParse(await pDB.SQLGetString(pReader, 2), out int lRevGroup);
            // TerminalNo is parsed the same way, so a non-numeric value becomes 0.
            int.TryParse(await pDB.SQLGetString(pReader, 0), out int lTermNo);
            return new SdhTerminalModel
            {
                TermNo = lTermNo,
                Description = await pDB.SQLGetString(pReader, 1),
                RevGroup = lRevGroup,
                Printer = await pDB.SQLGetString(pReader, 3)
            };
        }
    }
}
