using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The GL codes of the venue (SdlGLCodes): loading, saving and checking their mappings.
    /// </summary>
    public class SdlGLCode
    {
        /// <summary>
        /// The GL codes that match the given WHERE clause.
        /// </summary>
        public static Task<List<SdlGLCodeModel>> loadall(string pWhere)
        {
            return SdhQuery.Items("SELECT GLCodeID, ProductID, CategoryID, SubCategoryID, IsNonAccom, GLAccount, GLAccountDescription FROM SdlGLCodes WITH (NOLOCK) " + pWhere,
                async (DB, SQLDta) => new SdlGLCodeModel
                {
                    GLCodeID = await DB.SQLGetId(SQLDta, 0),
                    ProductID = await DB.SQLGetId(SQLDta, 1),
                    CategoryID = await DB.SQLGetId(SQLDta, 2),
                    SubCategoryID = await DB.SQLGetId(SQLDta, 3),
                    IsNonAccom = await DB.SQLGetBoolean(SQLDta, 4),
                    GLAccount = await DB.SQLGetString(SQLDta, 5),
                    GLAccountDescription = await DB.SQLGetString(SQLDta, 6)
                });
        }

        /// <summary>
        /// The INSERT statement of a GL code.
        /// </summary>
        public static string GetInsertString(SdlGLCodeModel pCode)
        {
            // Ids of 0 or less are stored as NULL; the caller runs the statement as it is.
            Func<int, string> lId = pID => pID > 0 ? pID.ToString() : "NULL";
            Func<string, string> lText = pText => pText == null ? "NULL" : "N'" + pText.Replace("'", "''") + "'";
            return "INSERT INTO SdlGLCodes (GLCodeID, ProductID, CategoryID, SubCategoryID, IsNonAccom, GLAccount, GLAccountDescription) VALUES (" +
                lId(pCode.GLCodeID) + "," + lId(pCode.ProductID) + "," + lId(pCode.CategoryID) + "," + lId(pCode.SubCategoryID) + "," +
                DatabaseHandler.SQLBoolean(pCode.IsNonAccom) + "," + lText(pCode.GLAccount) + "," + lText(pCode.GLAccountDescription) + ")";
        }

        /// <summary>
        /// Whether day ends close from month ends, reconciliations come from sales recons and
        /// exports from the accounting holding.
        /// </summary>
        public static void CheckAccountingExported(out bool pDoCloseFromMonthEnds, out bool pReConsFromSalesRecon, out bool pExportFromAccountingHolding)
        {
            // The route by which the venue has exported so far: month ends, day ends (sales
            // reconciliations) or accounting exports.
            pDoCloseFromMonthEnds = DBUtils.Exists("SdlMonthEnds", "WHERE DateExported IS NOT NULL").Result;
            pReConsFromSalesRecon = DBUtils.Exists("SdSalesRecon", "WHERE DateExported IS NOT NULL").Result;
            pExportFromAccountingHolding = DBUtils.Exists("SdlAccountingExports", "WHERE DateExported IS NOT NULL").Result;
        }

        /// <summary>
        /// Saves the GL codes of the revenue centres mapped to analysis categories.
        /// </summary>
        public static async Task SaveRevenueCentreCodes(List<AnalysisCategory> pMappings)
        {
            // Each revenue centre's GL code is the analysis category it is mapped to; a mapping
            // without a category clears the centre's code.
            // The new codes' ids are taken before the transaction, whose writes the sequence's
            // own connection would wait on.
            var lIDs = new Dictionary<AnalysisCategory, int>();
            foreach (AnalysisCategory lMapping in pMappings)
            {
                if (lMapping.PosRevenueID > 0 && (lMapping.ID > 0 || !string.IsNullOrEmpty(lMapping.InternalGUID)))
                {
                    lIDs[lMapping] = await SdlSequence.GetNextValue("SdlGLCodes");
                }
            }
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DbTransaction lTran = await DB.BeginTransaction();
                try
                {
                    foreach (AnalysisCategory lMapping in pMappings)
                    {
                        if (lMapping.PosRevenueID <= 0)
                        {
                            continue;
                        }
                        await SdhQuery.Execute("DELETE FROM SdlGLCodes WHERE PosRevenueID=@PosRevenueID", DB, lTran, "@PosRevenueID", lMapping.PosRevenueID);
                        if (!lIDs.TryGetValue(lMapping, out int lID))
                        {
                            continue;
                        }
                        string lAccount = lMapping.ID > 0 ? lMapping.ID.ToString() : lMapping.InternalGUID;
                        await SdhQuery.Execute("INSERT INTO SdlGLCodes (GLCodeID, PosRevenueID, GLAccount, GLAccountDescription) VALUES (@GLCodeID, @PosRevenueID, @GLAccount, @Description)", DB, lTran,
                            "@GLCodeID", lID, "@PosRevenueID", lMapping.PosRevenueID, "@GLAccount", lAccount, "@Description", (object)lMapping.Description ?? DBNull.Value);
                    }
                    lTran.Commit();
                }
                catch
                {
                    lTran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Whether every revenue centre is mapped.
        /// </summary>
        public static async Task<bool> ValidateRevCentreMapping()
        {
            // Every active revenue centre has a GL code.
            return !await DBUtils.Exists("SdlPOSRevenueCentres RC", "WHERE RC.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NOT EXISTS (SELECT 1 FROM SdlGLCodes G WITH (NOLOCK) WHERE G.PosRevenueID=RC.POSRevenueID AND G.GLAccount IS NOT NULL)");
        }
    }
}
