/*
 * Looks up, in the GarletorPastelMappings table, the identifiers an external accounting system
 * holds for local records. The long lookups run only when the active venue uses PASTEL, and the
 * GUID lookups by field or transaction run only for POSTLOGIC. Every lookup builds one SELECT TOP
 * 1 as text, opens its own database handler, reads at most the first row, and logs any exception
 * against the active venue instead of throwing it. Callers then get the starting value: -1,
 * Guid.Empty or an empty string. TaxInvoiceNumber is the public entry and takes the accounting
 * system as an argument rather than reading it from the cache.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using DatabaseHandlers;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Logging;
using Newtonsoft.Json;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Wraps a column name in square brackets and doubles any closing bracket inside it, so
        /// "a]b" becomes "[a]]b]". A null name gives "[]".
        /// </summary>
        private static string quoteColumnName(string pName)
        {
            return "[" + (pName ?? string.Empty).Replace("]", "]]") + "]";
        }
        /// <summary>
        /// A positive pSupplierID is returned as is, so (12, 5) gives 12. Zero or less falls back
        /// to matching AccountID = '5' against the supplier column, which gives -1 when nothing
        /// matches or the venue is not PASTEL.
        /// </summary>
        private static async Task<long> getSupplierInternalID(long pSupplierID, int pAccountID)
        {
            if (pSupplierID > 0)
            {
                return pSupplierID;
            }
            return await getInternalID("AccountID", pAccountID.ToString(), true);
        }

        /// <summary>
        /// Returns the mapped long ID for the row whose pField equals pValue. The result is -1 when
        /// the venue is not PASTEL, when no row matches or when the query fails.
        /// </summary>
        private static async Task<long> getInternalID(string pField, string pValue, bool pIsSupplier = false)
        {
            long internalID = -1;
            if (GarletorCache.ActiveVenue.AccountingSystem != AccountingSystemType.PASTEL)
            {
                return internalID;
            }
            try
            {
                // The supplier flag switches both the selected column and the IS NOT NULL filter,
                // so rows without an ID in that column are never picked.
                string dbColumnName = "Pastel_InternalID";
                if (pIsSupplier)
                {
                    dbColumnName = "Pastel_Supplier_InternalID";
                }
                string SQL = "SELECT TOP 1 GarletorPastelMappings." + dbColumnName + " FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings."
                            + quoteColumnName(pField) + "='" + (pValue ?? string.Empty).Replace("'", "''") + "' AND " + dbColumnName + " IS NOT NULL";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // Only ordinal 0 is read, matching the single selected column.
                            internalID = await DB.SQLGetLongId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, and internalID keeps whatever value it
                // held, normally -1.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, string.Empty, ex);
            }
            return internalID;
        }

        /// <summary>
        /// POSTLOGIC counterpart of getInternalID that returns InternalGuid instead. It starts at
        /// Guid.Empty, so callers see an empty GUID rather than null when nothing is found.
        /// </summary>
        private static async Task<Guid?> getInternalGUID(string pField, string pValue, bool pIsSupplier = false)
        {
            Guid? internalGUID = new Guid(System.Guid.Empty.ToString());
            if (GarletorCache.ActiveVenue.AccountingSystem != AccountingSystemType.POSTLOGIC)
            {
                return internalGUID;
            }
            try
            {
                string SQL = "SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings." + quoteColumnName(pField) + "='" + (pValue ?? string.Empty).Replace("'", "''") + "'";
                // With the supplier flag set, the selected column stays InternalGuid. Only the
                // filter changes, requiring Pastel_Supplier_InternalGUID to be set.
                if (pIsSupplier)
                {
                    SQL += " AND Pastel_Supplier_InternalGUID IS NOT NULL";
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            Guid id = await DB.SQLGetGuid(SQLdta, 0);
                            internalGUID = id;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, string.Empty, ex);
            }
            return internalGUID;
        }

        /// <summary>
        /// Finds the GUID mapped to any of the given transaction IDs within one close. pFieldName
        /// names the column compared against the list.
        /// </summary>
        private static async Task<Guid?> getInternalGUID(List<int> pTransactions, string pFieldName, int pCloseID)
        {
            Guid? internalGUID = new Guid(System.Guid.Empty.ToString());
            if (GarletorCache.ActiveVenue.AccountingSystem != AccountingSystemType.POSTLOGIC)
            {
                return internalGUID;
            }
            try
            {
                string SQL;
                string transIDs = string.Empty;
                // Joins the IDs with " , ", so [3, 7] becomes "3 , 7" for the IN clause. The IDs
                // are ints, so no quoting is needed.
                for (int i = 0; i < pTransactions.Count; i++)
                {
                    if (!string.IsNullOrEmpty(transIDs))
                    {
                        transIDs += " , ";
                    }
                    transIDs += pTransactions[i].ToString();
                }
                // An empty list returns Guid.Empty before any connection is opened, since "IN ()"
                // would not be valid SQL. A null list throws inside the try block, is logged, and
                // also yields Guid.Empty.
                if (string.IsNullOrEmpty(transIDs))
                {
                    return internalGUID;
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    SQL = "SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings." + quoteColumnName(pFieldName) + " IN (" + transIDs + ") AND CloseID=" + (pCloseID).ToString() + "";
                    DB.CreateCommand(SQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            Guid id = await DB.SQLGetGuid(SQLdta, 0);
                            internalGUID = id;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, string.Empty, ex);
            }
            return internalGUID;
        }

        /// <summary>
        /// Finds the GUID for an export (CloseID = pExportID) and deposit flag. Unlike the other
        /// GUID lookups, it runs whatever the venue's accounting system is.
        /// </summary>
        private static async Task<Guid?> getInternalGUID(string pGLCode, int pPaymentTypeID, int pExportID, bool pIsDeposit, bool pIsPaymentType)
        {
            Guid? internalGUID = new Guid(System.Guid.Empty.ToString());
            try
            {
                string SQL;
                // Doubles single quotes in the GL code once, up front, because it is embedded in
                // either branch below.
                string glCode = (pGLCode ?? string.Empty).Replace("'", "''");
                SQL = "SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.CloseID = " + (pExportID).ToString();
                SQL += " AND (";
                // A row matches either through its type ID, when that column is set, or through
                // its GL account, when the column is null. pPaymentTypeID is compared with
                // PaymentTypeID for payment types and with ExpenseTypeID otherwise. For example,
                // (true, id 4, GL "4000") matches PaymentTypeID=4, or a row with a null
                // PaymentTypeID and GLAccount='4000'.
                if (pIsPaymentType)
                {
                    SQL += "(GarletorPastelMappings.PaymentTypeID IS NOT NULL AND GarletorPastelMappings.PaymentTypeID=" + pPaymentTypeID.ToString() + ")";
                    SQL += " OR (GarletorPastelMappings.PaymentTypeID IS NULL AND GarletorPastelMappings.GLAccount='" + glCode + "')";
                }
                else
                {
                    SQL += "(GarletorPastelMappings.ExpenseTypeID IS NOT NULL AND GarletorPastelMappings.ExpenseTypeID=" + pPaymentTypeID.ToString() + ")";
                    SQL += " OR (GarletorPastelMappings.ExpenseTypeID IS NULL AND GarletorPastelMappings.GLAccount='" + glCode + "')";
                }
                // The outer parentheses opened above keep the OR inside them, so the IsDeposit
                // condition applies to both alternatives. SQLBoolean supplies the literal for the
                // flag.
                SQL += ") AND IsDeposit=" + DatabaseHandler.SQLBoolean(pIsDeposit) + "";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            internalGUID = await DB.SQLGetGuid(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, string.Empty, ex);
            }
            return internalGUID;
        }

        /// <summary>
        /// Returns the accounting system's reference for an invoice as text, or an empty string
        /// when there is none. PASTEL is keyed on InvoiceID and POSTLOGIC on Post_InvoiceID.
        /// </summary>
        public static async Task<string> TaxInvoiceNumber(int pInvoiceID, int pAccountingSystem)
        {
            string taxNumber = string.Empty;
            try
            {
                string SQL = "";
                switch (pAccountingSystem)
                {
                    case AccountingSystemType.PASTEL:
                        SQL = "SELECT TOP 1 GarletorPastelMappings.Pastel_InternalID FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.InvoiceID = " + (pInvoiceID).ToString() + "";
                        break;
                    case AccountingSystemType.POSTLOGIC:
                        SQL = "SELECT TOP 1 GarletorPastelMappings.InternalGuid FROM GarletorPastelMappings WITH (NOLOCK) WHERE GarletorPastelMappings.Post_InvoiceID = " + (pInvoiceID).ToString() + "";
                        break;
                    // Any other system returns an empty string before a connection is opened.
                    default:
                        return string.Empty;
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(SQL);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // The second switch must mirror the first, because the column that was
                            // selected decides whether a long or a GUID is read.
                            switch (pAccountingSystem)
                            {
                                case AccountingSystemType.PASTEL:
                                    long internalID = await DB.SQLGetLongId(SQLdta, 0);
                                    // IDs of zero or less are treated as missing, so 0 gives ""
                                    // while 57 gives "57".
                                    taxNumber = internalID > 0
                                        ? internalID.ToString()
                                        : string.Empty;
                                    break;
                                case AccountingSystemType.POSTLOGIC:
                                    Guid? internalGUID = await DB.SQLGetGuid(SQLdta, 0);
                                    // A null or empty GUID gives "". Any other GUID is returned in
                                    // its standard hyphenated string form.
                                    taxNumber = !GarletorCache.GuidIsNullOrEmpty(internalGUID)
                                        ? internalGUID.ToString()
                                        : string.Empty;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs against the cached active venue, not against pAccountingSystem, then
                // returns whatever taxNumber holds.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Accounting, string.Empty, ex);
            }
            return taxNumber;
        }
    }
}
