/*
 * Maintains the GarletorPastelMappings table, which links local records (taxes, invoices,
 * accounts, transactions, revenue centres, GL accounts, orders and more) to identifiers in an
 * external accounting system, and reconciles outgoing JSON objects with records that already exist
 * on the remote side. Callers start from initStruct, set the keys they need and pass the struct to
 * addLink. addLink builds one SQL batch: the first key that is set decides how it checks for an
 * existing mapping, sometimes deleting rows that conflict, and getInsertMappingSTR then adds the
 * INSERT. getSageID uses getAllCodes to page through the remote list, clears stale links through
 * removeLink and adopts a matching remote ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using System.IO;
using DatabaseHandlers;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Sets every key to its unset marker: -1 for numeric IDs, "" for strings, Guid.Empty and
        /// false for the flags. addLink picks its branch by comparing against these markers, so any
        /// field not left at -1 or "" is treated as set and can select the wrong branch.
        /// </summary>
        private static AddLinkStruct initStruct()
        {
            AddLinkStruct result = new AddLinkStruct();
            result.IsTax = false;
            result.UpdateFieldName = "";
            result.Pastel_InternalID = -1;
            result.TaxID = -1;
            result.InvoiceID = -1;
            result.AccountID = -1;
            result.ContactID = -1;
            result.ReservationID = -1;
            result.TransactionID = -1;
            result.GLAccount = "";
            result.OrderNumber = "";
            result.Link_TransactionID = -1;
            result.InternalGuid = Guid.Empty;
            result.Post_InvoiceID = -1;
            result.InternalCode = "";
            result.CloseID = -1;
            result.IsDeposit = false;
            result.ExpenseTypeID = -1;
            result.LevyID = -1;
            result.PaymentTypeID = -1;
            result.ProductID = -1;
            result.Purchase_ProductID = -1;
            result.Purchase_CategoryID = -1;
            result.Purchase_SubCategoryID = -1;
            result.GRV_CreditNoteID = -1;
            result.CategoryID = -1;
            result.SubCategoryID = -1;
            result.PosRevenueID = -1;
            return result;
        }

        private static bool addLink(AddLinkStruct pAddLinkStruct)
        {
            bool result = false;
            StringBuilder ret = new StringBuilder();
            string filter = string.Empty;
            try
            {
                // Numeric remote ID path, where 0 counts as a valid ID. Only the first key set, in
                // the order TaxID, InvoiceID, AccountID and so on, shapes the existence check,
                // although the insert writes every field.
                if (pAddLinkStruct.Pastel_InternalID >= 0)
                {
                    if (pAddLinkStruct.TaxID != -1)
                    {
                        //wo me have adjustment entries that handle multiple transactions 
                        //at once - each of these reference these items
                        //only allow one item to be linked, by handling this delete here before prepareing the insertion statement
                        filter = " WHERE " + pAddLinkStruct.UpdateFieldName + " <> " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND TaxID = " + pAddLinkStruct.TaxID.ToString();
                        // Runs before the existence check. Example: TaxID 5 has rows for remote
                        // IDs 10 and 12 and the new ID is 12. The row for 10 triggers deletion of
                        // every TaxID 5 row, the check below then finds nothing, and a single
                        // fresh row for 12 is inserted.
                        ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) DELETE FROM GarletorPastelMappings WHERE TaxID = " + pAddLinkStruct.TaxID.ToString() + ";");

                        filter = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND TaxID = " + pAddLinkStruct.TaxID.ToString();
                        // An exact match left after the cleanup ends the batch with 1, which skips
                        // the insert that is appended later.
                        ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN SELECT 1; RETURN; END;");
                    }
                    else if (pAddLinkStruct.InvoiceID != -1)
                    {
                        // The invoice check deletes nothing, so a different remote ID for the same
                        // invoice adds a second row instead of replacing the first.
                        filter = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND InvoiceID = " + pAddLinkStruct.InvoiceID.ToString();
                        ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN SELECT 1; RETURN; END;");
                    }
                    else if (pAddLinkStruct.AccountID != -1)
                    {
                        filter = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND AccountID = " + pAddLinkStruct.AccountID.ToString();
                        ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN SELECT 1; RETURN; END;");
                    }
                    else if (pAddLinkStruct.ReservationID != -1 && pAddLinkStruct.ContactID != -1)
                    {
                        // Both reservation and contact must be set; a reservation on its own falls
                        // through to the later branches.
                        filter = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND ReservationID = " + pAddLinkStruct.ReservationID.ToString() + " AND ContactID = " + pAddLinkStruct.ContactID.ToString();
                        ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN SELECT 1; RETURN; END;");
                    }
                    else if (pAddLinkStruct.TransactionID != -1)
                    {
                        filter = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND TransactionID = " + pAddLinkStruct.TransactionID.ToString();
                        // CloseID narrows the match only when it is positive, so the same
                        // transaction under a different close ID counts as not yet linked.
                        if (pAddLinkStruct.CloseID > 0)
                        {
                            filter += " AND CloseID = " + pAddLinkStruct.CloseID.ToString();
                        }
                        ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN SELECT 1; RETURN; END;");

                    }
                    else if (pAddLinkStruct.PosRevenueID != -1)
                    {
                        // Same remote ID and revenue centre already mapped: return 1 and leave the
                        // table unchanged.
                        filter = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() +
                            " AND PosRevenueID = " + pAddLinkStruct.PosRevenueID.ToString();
                        
                        ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN SELECT 1; RETURN; END;");
                        
                        //overwrite as internal id changed and reference changed (ie supplier or receive account)
                        filter = " WHERE PosRevenueID=" + pAddLinkStruct.PosRevenueID.ToString();
                        // Otherwise every row for the revenue centre is removed before the insert.
                        // If the delete reports no rows, the batch returns 0 and addLink gives
                        // false without inserting.
                        ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN DELETE FROM GarletorPastelMappings " + filter + "; IF ((SELECT @@ROWCOUNT) <= 0) BEGIN SELECT 0; RETURN; END; END;");
                    }
                    else if (pAddLinkStruct.GLAccount != "")
                    {
                        // Each optional key narrows the match only when it is positive. Example:
                        // GLAccount "1000" with CategoryID 3 matches rows with that GL, category 3
                        // and a NULL PosRevenueID, whatever their product or levy.
                        filter = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND GLAccount = " + DBUtils.SQLString(pAddLinkStruct.GLAccount);
                        if (pAddLinkStruct.PosRevenueID > 0)
                        {
                            filter += " AND PosRevenueID=" + pAddLinkStruct.PosRevenueID.ToString();
                        }
                        else
                        {
                            // Without a revenue centre, only rows whose PosRevenueID is NULL
                            // match, so a GL link tied to a revenue centre never blocks one that
                            // has none.
                            filter += " AND PosRevenueID IS NULL";
                        }
                        if (pAddLinkStruct.CategoryID > 0)
                        {
                            filter += " AND CategoryID=" + pAddLinkStruct.CategoryID.ToString();
                        }
                        if (pAddLinkStruct.SubCategoryID > 0)
                        {
                            filter += " AND SubCategoryID=" + pAddLinkStruct.SubCategoryID.ToString();
                        }
                        if (pAddLinkStruct.ProductID > 0)
                        {
                            filter += " AND ProductID=" + pAddLinkStruct.ProductID.ToString();
                        }
                        if (pAddLinkStruct.Purchase_ProductID > 0)
                        {
                            filter += " AND Purchase_ProductID=" + pAddLinkStruct.Purchase_ProductID.ToString();
                        }
                        if (pAddLinkStruct.Purchase_CategoryID > 0)
                        {
                            filter += " AND Purchase_CategoryID=" + pAddLinkStruct.Purchase_CategoryID.ToString();
                        }
                        if (pAddLinkStruct.Purchase_SubCategoryID > 0)
                        {
                            filter += " AND Purchase_SubCategoryID=" + pAddLinkStruct.Purchase_SubCategoryID.ToString();
                        }
                        if (pAddLinkStruct.LevyID > 0)
                        {
                            filter += " AND LevyID=" + pAddLinkStruct.LevyID.ToString();
                        }
                        if (pAddLinkStruct.PaymentTypeID > 0)
                        {
                            filter += " AND PaymentTypeID=" + pAddLinkStruct.PaymentTypeID.ToString();
                        }
                        if (pAddLinkStruct.ExpenseTypeID > 0)
                        {
                            filter += " AND ExpenseTypeID=" + pAddLinkStruct.ExpenseTypeID.ToString();
                        }

                        ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN SELECT 1; RETURN; END;");
                    }
                    else if (pAddLinkStruct.OrderNumber != "")
                    {
                        // GRV_CreditNoteID narrows the order-number match only when it is
                        // positive.
                        filter = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND OrderNumber = " + DBUtils.SQLString(pAddLinkStruct.OrderNumber);
                        if (pAddLinkStruct.GRV_CreditNoteID > 0)
                        {
                            filter += " AND GRV_CreditNoteID=" + pAddLinkStruct.GRV_CreditNoteID.ToString();
                        }
                        ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN SELECT 1; RETURN; END;");
                    }
                    else if (pAddLinkStruct.Link_TransactionID != -1)
                    {
                        filter = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND Link_TransactionID = " + pAddLinkStruct.Link_TransactionID.ToString();
                        ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN SELECT 1; RETURN; END;");
                    }
                    else if (pAddLinkStruct.Post_InvoiceID != -1)
                    {
                        filter = " WHERE " + pAddLinkStruct.UpdateFieldName + " = " + pAddLinkStruct.Pastel_InternalID.ToString() + " AND Post_InvoiceID = " + pAddLinkStruct.Post_InvoiceID.ToString();
                        ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN SELECT 1; RETURN; END;");
                    }
                }
                else if (GarletorCache.GuidIsNullOrEmpty(pAddLinkStruct.InternalGuid) == false)
                {
                    // The Guid is concatenated with its default string form, the hyphenated
                    // 36-character layout, so stored values must use that form to match.
                    filter = " WHERE " + pAddLinkStruct.UpdateFieldName + " = '" + pAddLinkStruct.InternalGuid + "'";
                    if (pAddLinkStruct.PosRevenueID > 0)
                    {
                        filter += " AND PosRevenueID=" + pAddLinkStruct.PosRevenueID.ToString();
                    }
                    else
                    {
                        filter += " AND PosRevenueID IS NULL";
                    }
                    if (pAddLinkStruct.CategoryID > 0)
                    {
                        filter += " AND CategoryID=" + pAddLinkStruct.CategoryID.ToString();
                    }
                    if (pAddLinkStruct.SubCategoryID > 0)
                    {
                        filter += " AND SubCategoryID=" + pAddLinkStruct.SubCategoryID.ToString();
                    }
                    if (pAddLinkStruct.ProductID > 0)
                    {
                        filter += " AND ProductID=" + pAddLinkStruct.ProductID.ToString();
                    }
                    if (pAddLinkStruct.Purchase_ProductID > 0)
                    {
                        filter += " AND Purchase_ProductID=" + pAddLinkStruct.Purchase_ProductID.ToString();
                    }
                    if (pAddLinkStruct.Purchase_CategoryID > 0)
                    {
                        filter += " AND Purchase_CategoryID=" + pAddLinkStruct.Purchase_CategoryID.ToString();
                    }
                    if (pAddLinkStruct.Purchase_SubCategoryID > 0)
                    {
                        filter += " AND Purchase_SubCategoryID=" + pAddLinkStruct.Purchase_SubCategoryID.ToString();
                    }
                    if (pAddLinkStruct.LevyID > 0)
                    {
                        filter += " AND LevyID=" + pAddLinkStruct.LevyID.ToString();
                    }
                    if (pAddLinkStruct.PaymentTypeID > 0)
                    {
                        filter += " AND PaymentTypeID=" + pAddLinkStruct.PaymentTypeID.ToString();
                    }
                    if (pAddLinkStruct.ExpenseTypeID > 0)
                    {
                        filter += " AND ExpenseTypeID=" + pAddLinkStruct.ExpenseTypeID.ToString();
                    }
                    if (pAddLinkStruct.TransactionID > 0)
                    {
                        filter += " AND TransactionID=" + pAddLinkStruct.TransactionID.ToString();
                    }


                    ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN SELECT 1; RETURN; END;");
                }
                else if (string.IsNullOrEmpty(pAddLinkStruct.InternalCode) == false)
                {
                    // Code remote ID path, always keyed on TaxID, which stays -1 when the caller
                    // did not set one. Single quotes are doubled so that a quote inside the code
                    // cannot end the SQL literal early.
                    filter = " WHERE TAXID=" + pAddLinkStruct.TaxID.ToString() + " AND " + pAddLinkStruct.UpdateFieldName + " = '" + pAddLinkStruct.InternalCode.Replace("'", "''") + "'";
                    ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN SELECT 1; RETURN; END;");

                    //overwrite as internal id changed and reference changed
                    filter = "WHERE TAXID=" + pAddLinkStruct.TaxID.ToString();
                    // The same replace pattern as the revenue-centre branch: the tax's old rows
                    // are deleted, and a delete that removes nothing stops the batch with 0.
                    ret.Append("IF (EXISTS(SELECT 1 FROM GarletorPastelMappings WITH (NOLOCK) " + filter + ")) BEGIN DELETE FROM GarletorPastelMappings " + filter + "; IF ((SELECT @@ROWCOUNT) <= 0) BEGIN SELECT 0; RETURN; END; END;");
                }
                else
                {
                    // No numeric, GUID or code remote ID was given, so nothing is sent to the
                    // database.
                    return false;
                }
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    try
                    {
                        lock(DB)
                        {
                            // The insert is appended after the checks so that any earlier RETURN
                            // in the batch skips it.
                            ret.Append(" " + getInsertMappingSTR(pAddLinkStruct));
                            // When the checks fall through, this is the first result set the batch
                            // produces, because DECLARE, INSERT, DELETE and the IF conditions
                            // return no rows.
                            ret.Append(" SELECT @@ROWCOUNT;");

                            DB.CreateCommand(ret.ToString(), null);
                            // getInsertMappingSTR refers to these two parameters by name; a new
                            // mapping always starts with IsAllocated set to false.
                            DB.AddParameter("@IsDeposit", System.Data.DbType.Boolean, pAddLinkStruct.IsDeposit, System.Data.ParameterDirection.Input);
                            DB.AddParameter("@IsAllocated", System.Data.DbType.Boolean, false, System.Data.ParameterDirection.Input);
                            DB.SetCommandTimeout(0);
                            using (DbDataReader dr = DB.ExecuteReader(true).Result)
                            {
                                // Only the first row of the first result set is read. If no row
                                // comes back, the method falls through and returns false.
                                if (dr.Read())
                                {
                                    return DB.SQLGetId(dr, 0).Result > 0;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                }

            }
            catch (Exception ex)
            {
                // A database or SQL failure is logged against the active venue and reported as
                // false, the same result as a failed insert.
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Connection, "", ex);
                return false;
            }
            return result;
        }

        /// <summary>
        /// Runs the insert alone, with no existence check or cleanup, on a connection the caller
        /// owns. It returns true when at least one row was affected.
        /// </summary>
        private static async Task<bool> doInsertPastelMappings(AddLinkStruct pAddLinkStruct, IDatabase DB)
        {
            string strCmd = getInsertMappingSTR(pAddLinkStruct);

            DB.CreateCommand(strCmd, null);
            DB.AddParameter("@IsDeposit", System.Data.DbType.Boolean, pAddLinkStruct.IsDeposit, System.Data.ParameterDirection.Input);
            DB.AddParameter("@IsAllocated", System.Data.DbType.Boolean, false, System.Data.ParameterDirection.Input);
            DB.SetCommandTimeout(0);
            return await DB.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Same as the overload above, but the command joins the caller's transaction, so the
        /// caller decides whether to commit or roll back.
        /// </summary>
        private static async Task<bool> doInsertPastelMappings(AddLinkStruct pAddLinkStruct, IDatabase DB, DbTransaction pTrans)
        {
            string strCmd = getInsertMappingSTR(pAddLinkStruct);

            DB.CreateCommand(strCmd, pTrans);
            DB.AddParameter("@IsDeposit", System.Data.DbType.Boolean, pAddLinkStruct.IsDeposit, System.Data.ParameterDirection.Input);
            DB.AddParameter("@IsAllocated", System.Data.DbType.Boolean, false, System.Data.ParameterDirection.Input);
            DB.SetCommandTimeout(0);
            return await DB.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Chooses the remote identifier with the same precedence as addLink (numeric, then GUID,
        /// then code) and writes it to the column named by UpdateFieldName.
        /// </summary>
        private static string getInsertMappingSTR(AddLinkStruct pAddLinkStruct)
        {
            string internalId = string.Empty;
            if (pAddLinkStruct.Pastel_InternalID >= 0)
            {
                internalId = DBUtils.SQLSetIDLongStr(pAddLinkStruct.Pastel_InternalID);
            }
            else if (GarletorCache.GuidIsNullOrEmpty(pAddLinkStruct.InternalGuid) == false)
            {
                internalId = "'" + pAddLinkStruct.InternalGuid + "'";
            }
            else if (string.IsNullOrEmpty(pAddLinkStruct.InternalCode) == false)
            {
                // Quotes are doubled the same way as in addLink's code branch, so Bar's becomes
                // 'Bar''s'.
                internalId = "'" + pAddLinkStruct.InternalCode.Replace("'", "''") + "'";
            }

            // MappingID comes from Seq_SdlPastelMappings within the same batch. The column list
            // and the VALUES list are matched by position, 26 entries each, so adding a column
            // means editing both lists in the same place. When IsTax is set, TaxID is written as a
            // bare number; otherwise it goes through DBUtils.SQLSetIdStr like the other ID
            // columns.
            string arg1 = @"DECLARE @MappingID INT = NEXT VALUE FOR [Seq_SdlPastelMappings]; INSERT INTO GarletorPastelMappings (MappingID,"
                            + pAddLinkStruct.UpdateFieldName + @",TaxID,InvoiceID,AccountID,ContactID,ReservationID,TransactionID,GLAccount,OrderNumber,Link_TransactionID,Post_InvoiceID,CloseID,IsDeposit,IsAllocated,
ProductID,Purchase_ProductID,LevyID,ExpenseTypeID,PaymentTypeID,PosRevenueID,CategoryID,SubCategoryID,Purchase_CategoryID,
Purchase_SubCategoryID,GRV_CreditNoteID) 
VALUES (@MappingID," +

                            internalId + "," + (pAddLinkStruct.IsTax == true ? pAddLinkStruct.TaxID.ToString() : DBUtils.SQLSetIdStr(pAddLinkStruct.TaxID)) + ","
                            + DBUtils.SQLSetIdStr(pAddLinkStruct.InvoiceID) + "," + DBUtils.SQLSetIdStr(pAddLinkStruct.AccountID) + ","
                            + DBUtils.SQLSetIdStr(pAddLinkStruct.ContactID) + "," + DBUtils.SQLSetIdStr(pAddLinkStruct.ReservationID) + ","
                            + DBUtils.SQLSetIdStr(pAddLinkStruct.TransactionID) + "," + DBUtils.SQLString(pAddLinkStruct.GLAccount) + ","
                            + DBUtils.SQLString(pAddLinkStruct.OrderNumber) + "," + DBUtils.SQLSetIdStr(pAddLinkStruct.Link_TransactionID) + ","
                            + DBUtils.SQLSetIdStr(pAddLinkStruct.Post_InvoiceID) + "," + DBUtils.SQLSetIdStr(pAddLinkStruct.CloseID) + ","
                            + "@IsDeposit,@IsAllocated," + DBUtils.SQLSetIdStr(pAddLinkStruct.ProductID) + "," + DBUtils.SQLSetIdStr(pAddLinkStruct.Purchase_ProductID) + ","
                            + DBUtils.SQLSetIdStr(pAddLinkStruct.LevyID) + "," + DBUtils.SQLSetIdStr(pAddLinkStruct.ExpenseTypeID) + ","
                            + DBUtils.SQLSetIdStr(pAddLinkStruct.PaymentTypeID) + "," + DBUtils.SQLSetIdStr(pAddLinkStruct.PosRevenueID) + ","
                            + DBUtils.SQLSetIdStr(pAddLinkStruct.CategoryID) + "," + DBUtils.SQLSetIdStr(pAddLinkStruct.SubCategoryID) + ","
                            + DBUtils.SQLSetIdStr(pAddLinkStruct.Purchase_CategoryID) + ","
                            + DBUtils.SQLSetIdStr(pAddLinkStruct.Purchase_SubCategoryID) + "," + DBUtils.SQLSetIdStr(pAddLinkStruct.GRV_CreditNoteID) + ");";

            return arg1;
        }

        /// <summary>
        /// Deletes every mapping that carries this numeric remote ID, whatever local record it
        /// points at. pIsSupplier switches the column to Pastel_Supplier_InternalID. Returns true
        /// if at least one row was removed; returns false if none were removed or if the error was
        /// logged.
        /// </summary>
        private static async Task<bool> removeLink(long pPastel_InternalID, bool pIsSupplier)
        {
            bool result = false;
            string strCmd = "";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    strCmd = "DELETE FROM GarletorPastelMappings WHERE ";
                    if (pIsSupplier)
                    {
                        strCmd += "Pastel_Supplier_InternalID = " + pPastel_InternalID.ToString();
                    }
                    else
                    {
                        strCmd += "Pastel_InternalID = " + pPastel_InternalID.ToString();
                    }

                    DB.CreateCommand(strCmd, null);
                    DB.SetCommandTimeout(0);
                    result = await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Connection, "", ex);
                return false;
            }
            return result;
        }

        /// <summary>
        /// Removes every mapping for the tax, whichever remote ID it holds. It returns false both
        /// when no rows matched and when an error was logged.
        /// </summary>
        private static async Task<bool> removeTaxLink(int pTaxID)
        {
            bool result = false;
            string strCmd = "";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    strCmd = "DELETE FROM GarletorPastelMappings WHERE TaxID = " + pTaxID.ToString();

                    DB.CreateCommand(strCmd, null);
                    DB.SetCommandTimeout(0);
                    result = await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Connection, "", ex);
                return false;
            }
            return result;
        }

        /// <summary>
        /// Removes every mapping for the revenue centre. Its return value follows the same rules as
        /// removeTaxLink.
        /// </summary>
        private static async Task<bool> removeRevCentreLink(int pPosRevenueID)
        {
            bool result = false;
            string strCmd = "";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    strCmd = "DELETE FROM GarletorPastelMappings WHERE PosRevenueID = " + pPosRevenueID.ToString();

                    DB.CreateCommand(strCmd, null);
                    DB.SetCommandTimeout(0);
                    result = await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Connection, "", ex);
                return false;
            }
            return result;
        }

        /// <summary>
        /// Both outputs stay empty unless AccountingSystem is 1. In that case the class-level
        /// defaults are used, and both are replaced by the venue's own user name and password
        /// whenever the venue's user name is not empty, even if its password is.
        /// </summary>
        private static void getCredentials(out string pUserName, out string pPassword)
        {
            pUserName = "";
            pPassword = "";
            if (GarletorCache.ActiveVenue.AccountingSystem == 1)
            {
                pUserName = mSageLiveUserName;
                pPassword = mSagePassword;
                if (!string.IsNullOrEmpty(GarletorCache.ActiveVenue.SageUserName))
                {
                    pUserName = GarletorCache.ActiveVenue.SageUserName;
                    pPassword = GarletorCache.ActiveVenue.SagePassword;
                }
            }
        }

        /// <summary>
        /// Rewrites pData["ID"] in place and returns it. The work runs only when pCheckDuplicate is
        /// set and either the ID is not positive or the URL starts with one of the listed prefixes.
        /// codes is passed by ref so that one remote list, fetched once, serves a series of calls.
        /// </summary>
        private static long getSageID(JObject pData, string pRequestUrl, bool pCheckDuplicate, ref List<JObject> codes)
        {
            try
            {
                if (pCheckDuplicate)
                {
                    if ((Convert.ToInt64(pData["ID"]) <= 0) || (pRequestUrl.StartsWith("Account/")) || (pRequestUrl.StartsWith("BankAccount/")) || (pRequestUrl.StartsWith("TaxType/")) || (pRequestUrl.StartsWith("CustomerCategory/")) || (pRequestUrl.StartsWith("Supplier/")))
                    {
                        // A negative ID is reset to 0 unless the URL starts with TaxType/; that
                        // prefix keeps its negative value, and the later check for ID <= 0 still
                        // leads it to the name lookup.
                        if ((Convert.ToInt64(pData["ID"]) < 0) && (pRequestUrl.StartsWith("TaxType/") == false))
                        {
                            pData["ID"] = 0;
                        }

                        // The remote list is fetched only on the first call that needs it and then
                        // stays with the caller through the ref parameter.
                        if (codes == null)
                        {
                            codes = getAllCodes(pRequestUrl);
                        }

                        if (codes.Count > 0)
                        {
                            if (Convert.ToInt64(pData["ID"]) > 0)
                            {
                                // A positive ID that the remote list no longer contains is stale.
                                // Its local mappings are deleted and the ID is reset to 0, so the
                                // object is matched by name below.
                                if (codes.FirstOrDefault(o => o["ID"] != null && Convert.ToInt64(o["ID"]) == Convert.ToInt64(pData["ID"])) == null)
                                {
                                    removeLink(Convert.ToInt64(pData["ID"]), pRequestUrl.StartsWith("Supplier/")).Wait();

                                    pData["ID"] = 0;
                                }
                            }
                            // Example: {ID: -1, Name: "Bank"} posted to "Account/Save" while the
                            // remote list holds {ID: 42, Name: "Bank"}. The ID becomes 0, the name
                            // matches, and 42 is returned.
                            if (Convert.ToInt64(pData["ID"]) <= 0)
                            {
                                JObject orig = null;
                                if (pRequestUrl.Contains("CustomerCategory"))
                                {
                                    // Customer categories are matched on Description and all other
                                    // types on Name. If pData lacks that property, ToString
                                    // throws; the catch below logs the error and the ID is
                                    // returned as it stands.
                                    orig = codes.FirstOrDefault(o => o["Description"] != null && o["Description"].ToString() == pData["Description"].ToString());
                                }
                                else
                                {
                                    orig = codes.FirstOrDefault(o => o["Name"] != null && o["Name"].ToString() == pData["Name"].ToString());
                                }
                                if (orig != null)
                                {
                                    pData["ID"] = orig["ID"];
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                // Errors are logged and swallowed, and the ID returned is whatever pData holds at
                // that point, which may already have been reset to 0.
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Connection, "", ex);
            }
            catch (Exception ex)
            {
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Connection, "", ex);
            }
            return Convert.ToInt64(pData["ID"]);
        }

        /// <summary>
        /// Reads every remote record of one type, one page per request, stopping at the first page
        /// that reports zero results or at an empty or missing response body. "Save" in the request
        /// URL is replaced with "Get", so "Account/Save" is fetched as "Account/Get".
        /// </summary>
        private static List<JObject> getAllCodes(string pRequestUrl)
        {
            int skipCount = 0;
            string url = "";
            string userName = "";
            string password = "";
            string ContentLine;

            // ServicePointManager settings apply to the whole process, so this also forces TLS 1.2
            // for every later HttpWebRequest.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            List<JObject> jsonObjects = new List<JObject>();
            userName = "";
            password = "";
            getCredentials(out userName, out password);
            do
            {
                // The skip offset grows by 100 with each request: 0, 100, 200 and so on.
                url = getURL() + pRequestUrl.Replace("Save", "Get") + "?$skip=" + (100 * skipCount).ToString() + "&apikey=" + getAPIKey() + "&companyid=" + GarletorCache.ActiveVenue.PastelCompanyID.ToString();
                skipCount++;
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create((url));
                request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(userName + ":" + password)));
                request.KeepAlive = false;
                request.Timeout = 100000;
                request.Method = "GET";
                // Requests are throttled through RateLimiter only when AccountingSystem is 1.
                if (GarletorCache.ActiveVenue.AccountingSystem == 1)
                {
                    RateLimiter.WaitUntilLimit();
                }
                // GetResponse throws a WebException for HTTP error statuses; it is not caught here
                // and reaches the caller, which in getSageID logs it.
                using (WebResponse response = request.GetResponse())
                {
                    if (response != null)
                    {
                        using (System.IO.Stream resStream = response.GetResponseStream())
                        {
                            if (resStream != null)
                            {
                                using (System.IO.StreamReader readStream = new System.IO.StreamReader(resStream))
                                {
                                    ContentLine = readStream.ReadToEnd();
                                }

                                if (!string.IsNullOrEmpty(ContentLine))
                                {
                                    JObject message = JObject.Parse(ContentLine);
                                    // A page that reports zero results marks the end of the list.
                                    if ((int)message["ReturnedResults"] == 0)
                                    {
                                        break;
                                    }
                                    jsonObjects.AddRange(message["Results"].Children<JObject>());
                                    // Goes back to the loop condition, which is always true, and
                                    // requests the next page.
                                    continue;
                                }
                            }
                        }
                    }
                }
                // Any response that did not reach continue, such as an empty body, also ends the
                // loop.
                break;
            } while (true);



            return jsonObjects;
        }

        /// <summary>
        /// Returns "" for a null token; otherwise returns its text cut to at most maxLength
        /// characters, so "Receivables" with a limit of 5 gives "Recei". A negative maxLength makes
        /// Substring throw ArgumentOutOfRangeException.
        /// </summary>
        private static string GetStringMax(JToken pText, int maxLength)
        {
            string ret = "";

            if (pText != null)
            {

                ret = pText.ToString();
                if (ret.Length > maxLength)
                {
                    ret = ret.Substring(0, maxLength);
                }
                return ret;
            }

            return ret;

        }

        /// <summary>
        /// Calls the main overload with a null code list, so no list from earlier calls is reused,
        /// and whatever list that overload fills is discarded on return.
        /// </summary>
        private static bool getWebResponse(string pRequestUrl, JObject pOriginalData, ref string pResponse, int pExportID = 0, bool pCheckDuplicate = false)
        {
            List<JObject> CodeLibrary = null;
            return getWebResponse(pRequestUrl, pOriginalData, ref pResponse, pExportID, ref CodeLibrary, pCheckDuplicate);
        }





    }

}
