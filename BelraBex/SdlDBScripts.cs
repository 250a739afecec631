using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;

namespace BelraBex
{
    /// <summary>
    /// The database scripts kept in SsScripts and the metadata update.
    /// </summary>
    public class SdlDBScripts
    {
        /// <summary>
        /// Refreshes the metadata of every view, so that views over tables that the scripts
        /// changed see the tables' current columns.
        /// </summary>
        public static async Task DoMetaUpdate(int pVenueID)
        {
            List<string> views = await SdhQuery.Items("SELECT name FROM sys.views", (DB, SQLdta) => DB.SQLGetString(SQLdta, 0));
            foreach (string view in views)
            {
                try
                {
                    await SdhQuery.Execute("EXEC sp_refreshview @View", "@View", view);
                }
                catch (Exception e)
                {
                    CustomLogger.CreateLog(pVenueID, LordaliaLogType.eError, "Could not refresh view " + view, e);
                }
            }
        }

        /// <summary>
        /// The scripts of SsScripts that have not run yet, in the order of their IDs.
        /// </summary>
        public static Task<List<DBScriptInfo>> LoadScripts()
        {
            return SdhQuery.Items("SELECT ScriptID,Name,ReplicationOnly,Script FROM SsScripts WITH (NOLOCK) WHERE ISNULL(Processed,0) = 0 ORDER BY ScriptID",
                async (DB, SQLdta) => new DBScriptInfo
                {
                    mScriptID = await DB.SQLGetId(SQLdta, 0),
                    mName = await DB.SQLGetString(SQLdta, 1),
                    mReplicationOnly = await DB.SQLGetBoolean(SQLdta, 2),
                    mScript = await DB.SQLGetString(SQLdta, 3)
                });
        }

        /// <summary>
        /// Runs the scripts, their batches split at GO lines; a replication-only script runs only
        /// on a replicated database (one with sym_ tables). A failing script is logged and the
        /// others still run; the result is false when any failed.
        /// </summary>
        public static async Task<bool> ExecuteScripts(List<DBScriptInfo> pScripts, int pVenueID)
        {
            bool replicated = await DBUtils.CountRows("INFORMATION_SCHEMA.TABLES", "WHERE TABLE_NAME like 'sym_%'") > 0;
            bool result = true;
            foreach (DBScriptInfo script in pScripts)
            {
                if (script.mReplicationOnly && !replicated)
                {
                    await markScript(script.mScriptID, null);
                    continue;
                }
                try
                {
                    using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        foreach (string batch in Regex.Split(script.mScript ?? string.Empty, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                        {
                            if (batch.Trim().Length > 0)
                            {
                                DB.CreateCommand(batch);
                                DB.SetCommandTimeout(0);
                                await DB.ExecuteNonQuery();
                            }
                        }
                    }
                    await markScript(script.mScriptID, null);
                }
                catch (Exception e)
                {
                    CustomLogger.CreateLog(pVenueID, LordaliaLogType.eError, "Database script " + script.mScriptID + " " + script.mName + " failed", e);
                    await markScript(script.mScriptID, e.Message);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Marks the script as run, with the error it failed with (null when it ran).
        /// </summary>
        private static async Task markScript(int pScriptID, string pError)
        {
            await SdhQuery.Execute("UPDATE SsScripts SET Processed = 1, ErrorMessage = @ErrorMessage WHERE ScriptID = @ScriptID", "@ErrorMessage", pError, "@ScriptID", pScriptID);
        }
    }
}
