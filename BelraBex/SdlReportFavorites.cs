/*
 * Keeps each user's favourite reports as one JSON text in SdlReportFavorites. LoadAll deserializes
 * that text into a list, and SaveAll replaces the user's row and reloads it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The users' favourite reports.
    /// </summary>
    public class SdlReportFavorites
    {
        /// <summary>
        /// The favourite reports of the user.
        /// </summary>
        public static async Task<SdlReportFavoritesModel> LoadAll(int pUserID)
        {
            System.Data.DataTable rows = SdlCache.GetDataTable(await SdlCache.GetDataSet("SELECT Favorites FROM SdlReportFavorites WITH (NOLOCK) WHERE UserID = @UserID", "",
                new List<DBParam> { new DBParam { Name = "@UserID", DBType = System.Data.DbType.Int32, Value = pUserID } }));
            // No row yields an empty list. Only the first row's text is read.
            return new SdlReportFavoritesModel
            {
                ReportFavorites = rows.Rows.Count == 0 ? new List<ReportStruct>() : Newtonsoft.Json.JsonConvert.DeserializeObject<List<ReportStruct>>(Convert.ToString(rows.Rows[0][0]))
            };
        }

        /// <summary>
        /// Saves the favourite reports of the user.
        /// </summary>
        public static async Task<SdlReportFavoritesModel> SaveAll(SdlReportFavoritesModel pFavorites, int pUserID)
        {
            // One handler is opened and passed to the statement, then disposed when the block
            // ends.
            using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                // Delete-then-insert keeps one row per user. A null list is stored as an empty
                // JSON array.
                await SdhQuery.Execute("DELETE FROM SdlReportFavorites WHERE UserID = @UserID; INSERT INTO SdlReportFavorites (UserID, Favorites) VALUES (@UserID, @Favorites)", DB, null,
                    "@UserID", pUserID, "@Favorites", Newtonsoft.Json.JsonConvert.SerializeObject(pFavorites.ReportFavorites ?? new List<ReportStruct>()));
            }
            // Returns what is now stored, read back with a fresh query.
            return await LoadAll(pUserID);
        }
    }
}
