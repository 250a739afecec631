/*
 * Stamps tax type IDs onto the transactions of an export batch, invoices outstanding cancellation
 * fees, converts between objects and JSON, and builds the accounting mapping document, all driven
 * by settings on SdlCache.ActiveVenue. setTaxTypeID runs a fixed sequence of UPDATE statements
 * inside the caller's transaction; later statements overwrite the tax type that earlier ones wrote
 * for the rows they match, so their order decides the final value. invoiceAllCancellationFees
 * reads a stored procedure's rows and groups consecutive rows with the same reservation, account
 * and contact into one saved invoice. The string UpdateMapping overload wraps the JObject
 * overload, which fills named arrays from the Taxes, Products, PaymentTypes, ExpenseTypes and
 * AnalysisCategories helpers according to venue flags, and then serialises the result through
 * ConvertJsonToString.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.Common;
using Infrastructure.Common.Utilities;
using System.Threading.Tasks;
using Logging;

namespace BelraBex
{
    /// <summary>
    /// This class aims to contain all static accounting functions 
    /// relating to exports. Rather do not add any other functions here unless they are 
    /// relevent only to exports.
    /// </summary>
    public partial class SdlAccountingExports
    {

        /// <summary>
        /// Returns false only when pUpdateTaxes is set and Taxes fails, before any row is touched;
        /// a failing statement surfaces as an exception from Wait rather than as a false result,
        /// and every update runs in pTrans, so committing or rolling back is left to the caller.
        /// </summary>
        private static bool
            setTaxTypeID(int pExportID, DatabaseHandlers.DatabaseInterface.IDatabase DB, DbTransaction pTrans, bool pUpdateTaxes, ref string pMessage) {

            string SQLcmd;
            JArray accMappingArray = new JArray();
            // The third argument to Taxes is true only for Pastel venues, and its error text comes
            // back through pMessage.
            if (pUpdateTaxes && !Taxes(ref accMappingArray, ref pMessage, SdlCache.ActiveVenue.AccountingSystem == AccountingSystem.Pastel)) {
                return false;
            }

            //Venue Taxes
            // Accommodation
            SQLcmd = "UPDATE T SET T.TaxTypeID=" + SdlCache.ActiveVenue.PastelAccommodationTaxItemID.ToString()
                   + " FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdlProducts WITH (NOLOCK) ON T.ProductID=SdlProducts.ProductID"
                   + $" LEFT JOIN SdlProductTypes WITH (NOLOCK) ON SdlProductTypes.ProductTypeID=SdlProducts.ProductTypeID AND SdlProductTypes.ProductTypeType={(int)DepartmentType.None}"
                   + $" WHERE T.Pastel_ExportID={pExportID} AND T.IsLongStay={DatabaseHandlers.DatabaseHandler.SQLBoolean(false)}";
            // Wait blocks until each statement finishes, so every later update runs against the
            // values the earlier ones wrote in the same transaction.
            DB.CreateCommand(SQLcmd, pTrans);
            DB.SetCommandTimeout(0);
            DB.ExecuteNonQuery().Wait();

            #region Product Types


            // Sales product types take the tax mapped to their main-category product-type tax, and
            // ISNULL falls back to the zero tax item when no mapping exists; because
            // IsMainCategory is tested in WHERE, a row with no main-category tax link is not
            // updated and keeps the accommodation item from the first statement.
            SQLcmd = $@"UPDATE T SET T.TaxTypeID=ISNULL(M.Pastel_InternalID,{SdlCache.ActiveVenue.PastelZeroTaxItemID})
									FROM SdTransactions T  WITH (NOLOCK)
										INNER JOIN SdlProducts P WITH (NOLOCK) ON T.ProductID=P.ProductID
										LEFT JOIN SdlProductTypes PT WITH (NOLOCK) ON P.ProductTypeID=PT.ProductTypeID
										LEFT JOIN SxProductTypeTax WITH (NOLOCK) ON SxProductTypeTax.ProductTypeID=PT.ProductTypeID
										LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON M.TaxID=SxProductTypeTax.TaxID
									WHERE PT.ProductTypeType={(int)DepartmentType.Sales}
											AND T.Pastel_ExportID={pExportID} 
											AND T.IsLongStay={DatabaseHandlers.DatabaseHandler.SQLBoolean(false)}
											AND SxProductTypeTax.IsMainCategory={DatabaseHandlers.DatabaseHandler.SQLBoolean(true)}";

            // Both joins in the first statement are LEFT JOINs and its WHERE tests only the export
            // and long stay, so every non-long-stay row of the export, including levy, payment and
            // expense rows, received the accommodation item; this statement and those that follow
            // replace it for the rows they match.
            DB.CreateCommand(SQLcmd, pTrans);
            DB.SetCommandTimeout(0);
            DB.ExecuteNonQuery().Wait();

            // Long Stay (Uses Long stay tax type.)
            SQLcmd = "UPDATE SdTransactions SET TaxTypeID=" + SdlCache.ActiveVenue.PastelLongStayTaxItemID.ToString()
                   + " WHERE Pastel_ExportID=" + pExportID.ToString()
                    + " AND IsLongStay=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND ProductID IS NOT NULL";
            // Long-stay rows with a product get the long-stay item; the first statement and the
            // product-type statements all require IsLongStay false, so they leave these rows
            // alone.
            DB.CreateCommand(SQLcmd, pTrans);
            DB.SetCommandTimeout(0);
            DB.ExecuteNonQuery().Wait();

            SQLcmd = $@"UPDATE T SET T.TaxTypeID=ISNULL(M.Pastel_InternalID,{SdlCache.ActiveVenue.PastelZeroTaxItemID})
					 FROM SdTransactions T WITH (NOLOCK)
							INNER JOIN SdlProducts P WITH (NOLOCK) ON T.ProductID=P.ProductID
							LEFT JOIN SdlProductTypes PT WITH (NOLOCK) ON P.ProductTypeID=PT.ProductTypeID
							LEFT JOIN SxProductTypeTax WITH (NOLOCK) ON SxProductTypeTax.ProductTypeID=PT.ProductTypeID
							LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON M.TaxID=SxProductTypeTax.taxid
						WHERE PT.ProductTypeType={(int)DepartmentType.Accommodation}
								AND T.Pastel_ExportID={pExportID} 
								AND T.IsLongStay={DatabaseHandlers.DatabaseHandler.SQLBoolean(false)}
								AND (T.Tax1Perc != 0)
								AND SxProductTypeTax.IsMainCategory={DatabaseHandlers.DatabaseHandler.SQLBoolean(true)}";

            // Accommodation rows are split on Tax1Perc: for example a row at 15 gets its mapped
            // tax (or the zero item when unmapped), while a row at 0 is handled by the next
            // statement and gets the zero item.
            DB.CreateCommand(SQLcmd, pTrans);
            DB.SetCommandTimeout(0);
            DB.ExecuteNonQuery().Wait();

            //  Apply Accommodation taxes, zero rate items and no taxes to Accommodation tax type.
            SQLcmd = $@"UPDATE T SET T.TaxTypeID={SdlCache.ActiveVenue.PastelZeroTaxItemID}
					 FROM SdTransactions T WITH (NOLOCK)
							INNER JOIN SdlProducts P WITH (NOLOCK) ON T.ProductID=P.ProductID
							LEFT JOIN SdlProductTypes PT WITH (NOLOCK) ON P.ProductTypeID=PT.ProductTypeID
						WHERE PT.ProductTypeType={(int)DepartmentType.Accommodation}
								AND T.Pastel_ExportID={pExportID} 
								AND T.IsLongStay={DatabaseHandlers.DatabaseHandler.SQLBoolean(false)}
								AND (T.Tax1Perc = 0)";

            // A NULL Tax1Perc satisfies neither "!= 0" nor "= 0" in SQL, so such a row matches
            // neither accommodation statement, nor the levy or expense pairs below.
            DB.CreateCommand(SQLcmd, pTrans);
            DB.SetCommandTimeout(0);
            DB.ExecuteNonQuery().Wait();


            #endregion // Product Types

            #region Levies
            // Levy Taxes (Zero rated levy mapping to zero tax type or not mapped to zero tax type)
            SQLcmd = $@"UPDATE T SET T.TaxTypeID=isnull(M.Pastel_InternalID,{SdlCache.ActiveVenue.PastelZeroTaxItemID})
					 FROM SdTransactions T  WITH (NOLOCK)
										LEFT JOIN SxLevyTax X WITH (NOLOCK) ON X.LevyID=T.LevyID
										LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON M.TaxID=X.TaxID
					 WHERE T.Pastel_ExportID={pExportID}
							AND (T.Tax1Perc != 0) AND T.LevyID IS NOT NULL";
            // Levy rows are not filtered on IsLongStay, so a long-stay row carrying a LevyID is
            // also overwritten here or by the zero-rate levy statement.
            DB.CreateCommand(SQLcmd, pTrans);
            DB.SetCommandTimeout(0);
            DB.ExecuteNonQuery().Wait();

            // Levy Taxes  Apply Accommodation taxes, zero rate items and no taxes to levy tax type.
            SQLcmd = "UPDATE SdTransactions SET TaxTypeID=" + SdlCache.ActiveVenue.PastelZeroTaxItemID.ToString()
               + " WHERE Pastel_ExportID=" + pExportID.ToString() + " AND (Tax1Perc = 0) AND LevyID IS NOT NULL";
            DB.CreateCommand(SQLcmd, pTrans);
            DB.SetCommandTimeout(0);
            DB.ExecuteNonQuery().Wait();

            #endregion // Levies

            #region PaymentTypes
            // Payments
            SQLcmd = "UPDATE SdTransactions SET TaxTypeID=0"
                           + " WHERE Pastel_ExportID=" + pExportID.ToString() + " AND PaymentTypeID IS NOT NULL";
                // Payment rows get 0 rather than a configured tax item, overwriting whatever the
                // earlier statements wrote to them.
                DB.CreateCommand(SQLcmd, pTrans);
                DB.SetCommandTimeout(0);
                DB.ExecuteNonQuery().Wait();
            #endregion // PaymentTypes

            #region ExpenseTypes
            // Expenses
            SQLcmd = "UPDATE SdTransactions SET TaxTypeID=" + SdlCache.ActiveVenue.PastelExpensesTaxItemID.ToString()
                   + " WHERE Pastel_ExportID=" + pExportID.ToString() + " AND (Tax1Perc != 0) AND ExpenseTypeID IS NOT NULL";
            // Expense rows follow the same Tax1Perc split as levies: non-zero rows take the
            // venue's expenses tax item, and zero rows take the zero item in the next statement.
            DB.CreateCommand(SQLcmd, pTrans);
            DB.SetCommandTimeout(0);
            DB.ExecuteNonQuery().Wait();

            SQLcmd = "UPDATE SdTransactions SET TaxTypeID=" + SdlCache.ActiveVenue.PastelZeroTaxItemID.ToString()
                   + " WHERE Pastel_ExportID=" + pExportID.ToString() + " AND (Tax1Perc = 0) AND ExpenseTypeID IS NOT NULL";
            DB.CreateCommand(SQLcmd, pTrans);
            DB.SetCommandTimeout(0);
            DB.ExecuteNonQuery().Wait();
            
            #endregion // ExpenseTypes
            return true;
        }

        /// <summary>
        /// Checks if any cancellation fees were not invoiced and invoices them.
        /// </summary>
        /// <param name="pUserID">Current user's ID</param>
        /// <param name="DB">The database object.</param>
        /// <param name="pDBTran">The database transaction.</param>
        private async static Task<bool> invoiceAllCancellationFees(int pUserID, DatabaseHandlers.DatabaseInterface.IDatabase DB, DbTransaction pDBTran) {

            // The prev values hold the grouping key of the previous row; prevResID 0 means no row
            // has been read yet. A row whose reservation ID is 0 also leaves it at 0, so the row
            // after it is added with no boundary check.
            int prevResID = 0, prevAccID = 0, prevConID = 0;
            // Overwritten by the first row before any invoice can be saved.
            DateTime prevReserDate = Methods.GetCurrentDate();
            SdhInvoiceModel inv = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);

            try {
                DB.CreateCommand("UnInvoicedCanFees", pDBTran);
                DB.SetCommandTimeout(0);
                DB.SetCommandType(CommandType.StoredProcedure);

                using (DbDataReader SQLdta = await DB.ExecuteReader(true)) {
                    while (await SQLdta.ReadAsync()) {
                        int tranID = await DB.SQLGetId(SQLdta, 0);
                        int resID = await DB.SQLGetId(SQLdta, 1);
                        int accID = await DB.SQLGetId(SQLdta, 2);
                        int conID = await DB.SQLGetId(SQLdta, 3);
                        DateTime reserDate = await DB.SQLGetDateTime(SQLdta, 4);

                        // Grouping depends on the stored procedure returning rows with equal keys
                        // next to each other. For example, rows keyed (5,1,2), (5,1,2), (7,1,2)
                        // give one invoice for the first two, saved when the third arrives, and
                        // one for the third, saved after the loop.
                        if (prevResID > 0) {

                            if (prevResID != resID || prevAccID != accID || prevConID != conID) {

                                if (inv.Transactions != null) {
                                    inv.ReservationID = prevResID;
                                    inv.AccountID = prevAccID;
                                    inv.ContactID = prevConID;
                                    inv.Comments = "Folio " + inv.ReservationID;
                                    string outError;
                                    // Each invoice is dated with the reservation date of the last
                                    // row in its group. Any error text from SaveInvoice stops the
                                    // run with a false result.
                                    inv = SdhInvoice.SaveInvoice(inv, pUserID, prevReserDate, out outError, false, DB, pDBTran, false);
                                    // Returning here leaves any invoices already saved in pDBTran;
                                    // whether they are kept depends on what the caller does with
                                    // the transaction.
                                    if (!string.IsNullOrEmpty(outError)) {
                                        return false;
                                    }
                                    // A fresh model starts the next group, and the row that ended
                                    // the previous group is then added to it below.
                                    inv = new SdhInvoiceModel(SdlCache.ActiveVenue.VenueID);
                                }
                            }
                        }

                        prevResID = resID;
                        prevAccID = accID;
                        prevConID = conID;
                        prevReserDate = reserDate;
                        // The keys are updated before the transaction is added, so the current row
                        // is compared against the next one, not against itself.
                        SdhInvoice.AddTransaction(ref inv, tranID, DB, pDBTran);
                    }

                    // Inside the loop a group is saved only when a different key appears, so the
                    // final group has to be saved here.
                    if (inv.Transactions != null) {
                        inv.ReservationID = prevResID;
                        inv.AccountID = prevAccID;
                        inv.ContactID = prevConID;
                        inv.Comments = "Folio " + inv.ReservationID;
                        string outError;
                        inv = SdhInvoice.SaveInvoice(inv, pUserID, prevReserDate, out outError, false, DB, pDBTran, false);
                        if (!string.IsNullOrEmpty(outError)) {
                            return false;
                        }
                    }

                }
            }
            catch (Exception ex) {

                // The using block has already disposed the reader by the time the exception is
                // logged and false is returned.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex);
                return false;


            }
            return true;

        }

        /// <summary>
        /// Used to convert a C# object to a JSON string.
        /// </summary>
        /// <param name="pValue">The object to be converted.</param>
        public static string ConvertJsonToString(object pValue) {
            // Produces compact JSON and leaves out null members; MissingMemberHandling has no
            // effect on serialisation.
            return JsonConvert.SerializeObject(pValue, new JsonSerializerSettings() {
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            });
        }

        /// <summary>
        /// Used to convert a JSON string to a C# object.
        /// </summary>
        /// <param name="pValue">The JSON string to be converted.</param>
        public static object ConvertStringToJson(string pValue) {
            // With no target type, Newtonsoft returns JToken-based objects, such as a JObject for
            // a JSON object or a JArray for an array.
            return JsonConvert.DeserializeObject(pValue, new JsonSerializerSettings() {
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            });
        }

        /// <summary>
        /// Updates the account mapping. Tax, Product Group and Payment Type ids are set using their names.
        /// Returns a JSON data containing all accounting data.
        /// </summary>
        /// <param name="pUserID">The User ID.</param>
        /// <param name="accMappingData">The JSON String containing all accounting data.</param>
        /// <param name="pMessage">An error message to be displayed to the user.</param>
        public static bool
            UpdateMapping(int pUserID, ref string accMappingData, out string pMessage) {

            pMessage = string.Empty;
            JObject accMappingJson = new JObject();
            bool success;
            // Cleared before the call, so a failed update leaves the caller with an empty string
            // rather than stale data.
            accMappingData = string.Empty;
            success = UpdateMapping(pUserID, ref accMappingJson,  out pMessage);
            if (success) {
                accMappingData = ConvertJsonToString(accMappingJson);
            }
            return success;
        }

        /// <summary>
        /// Updates the account mapping. Tax, Product Group and Payment Type ids are set using their names.
        /// Returns a JSON data containing all accounting data.
        /// </summary>
        /// <param name="pUserID">The User ID.</param>
        /// <param name="accMappingData">The JSON object containing all accounting data.</param>
        /// <param name="pMessage">An error message to be displayed to the user.</param>
        public static bool
            UpdateMapping(int pUserID, ref JObject accMappingData, out string pMessage) {

            pMessage = string.Empty;
            bool pErr = true;

            // Always replaced with a new object, so the caller never gets back the JObject it
            // passed in.
            accMappingData = new JObject();

            try {
                // The property is read only for whatever its getter does; the value itself is
                // discarded.
                _ = SdlCache.ActiveVenueFromDB;

                if (SdlCache.ActiveVenue.AccountingSystem != AccountingSystem.Pastel && 
                    SdlCache.ActiveVenue.AccountingSystem != AccountingSystem.Sage) {

                    // Venues on any other accounting system get success and an empty object.
                    return true;
                }

                // One variable is passed by ref to every helper, and its current value is stored
                // under each key as soon as that helper returns.
                JArray tmpArray = new JArray();

                // A failing helper only clears pErr and the remaining sections still run, so the
                // method can return false with a partly filled object; every helper writes through
                // the same pMessage.
                if (!Taxes(ref tmpArray, ref pMessage, false)) {
                    pErr = false;
                }

                accMappingData[ "Taxes" ] = tmpArray;

                // The final argument decides the section: false here fills Products, while true
                // further down fills Purchases.
                if (!Products(ref tmpArray, ref pMessage, false)) {
                    pErr = false;
                }
                accMappingData["Products"] = tmpArray;

                // When payments are excluded, the PaymentTypes key is left out entirely rather
                // than set to an empty array.
                if (!SdlCache.ActiveVenue.PastelExcludePayments) {
                    if (!PaymentTypes(ref tmpArray, ref pMessage, false)) {
                        pErr = false;
                    }
                    accMappingData["PaymentTypes"] = tmpArray;
                }

                if (!ExpenseTypes(ref tmpArray, ref pMessage)) {
                    pErr = false;
                }
                accMappingData["ExpenseTypes"] = tmpArray;

                // Purchases (supplier groups)
                if (!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs) {
                    if (!Products(ref tmpArray, ref pMessage, true)) {
                        pErr = false;
                    }
                    accMappingData["Purchases"] = tmpArray;
                }

                // Revenue-centre mapping adds the analysis categories, plus the venue's analysis
                // type description and ID, which are read straight from the venue and not from a
                // helper.
                if (SdlCache.ActiveVenue.MapRevCentres) {
                    if (!AnalysisCategories(ref tmpArray, ref pMessage,  SdlCache.ActiveVenue.AccountingSystem == AccountingSystem.Pastel)) {
                        pErr = false;
                    }
                    accMappingData["AnalysisCategories"] = tmpArray;
                    accMappingData["AnalysisType"] = SdlCache.ActiveVenue.AccAnalysisTypeDescription;
                    accMappingData["AnalysisTypeID"] = SdlCache.ActiveVenue.AccountingAnalysisTypeID;
                }
            }
            catch(Exception e) {
                // Keys added before the exception stay in accMappingData, but the result is false.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", e);
                pErr = false;
            }
            return pErr;
        }
    }
}
