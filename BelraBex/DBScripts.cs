/*
 * Brings the database scripts and schema up to date, and reports whether running the scripts
 * failed or a restart is needed. UpdateDBScripts runs its steps in order: a primary-key check that
 * only logs, data repair queries when IsSymDSSlave returns false, and a one-time SsScripts column
 * migration. It then inserts the bundled scripts through readScripts, executes them through
 * paintScripts, and finishes with the meta update and agent rate fix. paintScripts writes its
 * outcome into the static mResponse, which UpdateDBScripts resets at the start of each call and
 * returns at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using DatabaseHandlers;
using Logging;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace BelraBex
{
	public class DBScripts
	{
		public struct Response
		{
			public bool Success;
			public bool Restart;
		}

        /// <summary>
        /// Shared with paintScripts. Each UpdateDBScripts call resets it before paintScripts can
        /// change it.
        /// </summary>
        private static Response mResponse;

		public static async Task<Response> UpdateDBScripts(int pVenueID)
        {
            mResponse = new Response { Success = true };

            try
            {
                // True when a user table, other than sym_ or dba_ tables and dtproperties, has no
                // primary key constraint. This is only logged, and the update carries on.
                if (await DBUtils.Exists("sysobjects so", @"where so.type = 'u' and so.name not like 'sym_%'
					and so.name not like 'dba_%' and so.name <> 'dtproperties' and so.name not in
					(SELECT TABLE_NAME FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE TABLE_NAME not like 'sym_%' AND TABLE_NAME <> 'dtproperties'
					AND OBJECTPROPERTY(OBJECT_ID(CONSTRAINT_SCHEMA + '.' + QUOTENAME(CONSTRAINT_NAME)), 'IsPrimaryKey') = 1)"))
                {
                    CustomLogger.CreateLog(pVenueID, LordaliaLogType.eError, "Could not verify primary IDs, please contact Lordalia Support to verify.");
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.eError, "", e);
            }

            if (!IsSymDSSlave())
            {
                try
                {
                    await runBackgroundScripts(pVenueID);
                }
                catch (Exception e)
                {
                    CustomLogger.CreateLog(pVenueID, LordaliaLogType.eError, "", e);
                }
            }

            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // Runs only once, because after StopOnError is renamed to ReplicationOnly,
                    // COL_LENGTH is no longer NULL. The default constraints are dropped before
                    // their columns because SQL Server will not drop a column that is still bound
                    // to a default.
                    DB.CreateCommand(@"IF COL_LENGTH('SsScripts','ReplicationOnly') IS NULL
					BEGIN
						EXEC SP_RENAME 'SsScripts.StopOnError', 'ReplicationOnly', 'COLUMN';
						ALTER TABLE SsScripts DROP DF_SsScripts_RunMetaUpdate;
						ALTER TABLE SsScripts DROP DF_SsScripts_TransactionIdent;
						ALTER TABLE SsScripts DROP COLUMN RunMetaUpdate;
						ALTER TABLE SsScripts DROP COLUMN ProgramVersion;
						ALTER TABLE SsScripts DROP COLUMN TransactionIdent;
					END");
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(pVenueID, LordaliaLogType.eError, "", e);
            }

            // SsScripts needs to be cleared if the dbid is not found
            if (!await DBUtils.Exists("SsScripts", "WHERE ScriptID=0"))
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand("DELETE FROM SsScripts");
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();
                }
            }

            // Errors that readScripts rethrows are not caught here, so they end the call before
            // the meta update and the agent rate fix run.
            if (await readScripts(pVenueID))
            {
                await paintScripts(pVenueID);
            }
           
            await SdlDBScripts.DoMetaUpdate(pVenueID);

            await SdhAccountRates.FixAgentRates();

            return mResponse;
        }


        /// <summary>
        /// Takes IDPrefix from the JSON config one folder above the base directory, or else from
        /// the XML config in the base directory; with neither file the prefix stays 0. Only a
        /// prefix above 1 gives true, so 2 gives true while 0 or 1 give false.
        /// </summary>
        internal static bool IsSymDSSlave()
        {
            int iDPrefix = 0;
            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "..\\LordaliaConfig.json"))
            {
                iDPrefix = Convert.ToInt32(JsonConvert.DeserializeObject<LordaliaConfig>(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "..\\LordaliaConfig.json")).IDPrefix);
            }
            else if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + "\\Lordalia.config"))
            {
                iDPrefix = Convert.ToInt32(Methods.LoadXMLConfig().IDPrefix);
            }

            return iDPrefix > 1;
        }

        private static async Task runBackgroundScripts(int pVenueID)
        {
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    // Clears the reversal day-end link on every quote transaction before the
                    // cash-up pass.
                    string query = @"UPDATE SdQuoteTransactions SET Reversed_SalesReconID = NULL WHERE Reversed_SalesReconID IS NOT NULL;";
                    DB.CreateCommand(query);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();

                    // Each cancelled transaction that has a cash-up number but no reversal gets
                    // the lowest cash-up number at or above its own. That cash-up must be made by
                    // the user who changed the transaction, after DateChanged; if none matches,
                    // the value is NULL. For example, if user 3 cashed up as 5 before the change
                    // and as 7 after it, the row gets 7.
                    query = @"
						SELECT CashUpNumber, DateCashedUp, UserID into #TmpCashups
						FROM SdTransactions T WITH (NOLOCK)
						where CashUpNumber IS NOT NULL
						group by CashUpNumber,DateCashedUp,UserID
						order by CashUpNumber;

						UPDATE SdTransactions SET Reversed_CashUpNumber =
						(SELECT min(T.CashUpNumber) from #TmpCashups T WITH (NOLOCK) WHERE T.CashUpNumber >= SdTransactions.CashUpNumber AND T.DateCashedUp > SdTransactions.DateChanged and T.UserID = SdTransactions.Change_UserID)
						WHERE SdTransactions.Reversed_CashUpNumber IS NULL AND SdTransactions.Cancel_TransactionID IS NOT NULL AND SdTransactions.CashUpNumber IS NOT NULL;

						DROP TABLE #TmpCashups;
						";

                    DB.CreateCommand(query);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();
                }

            }
            catch (Exception e)
            {
                CustomLogger.CreateLog( pVenueID, LordaliaLogType.eError, "", e);

            }
        }

        /// <summary>
        /// saved counts executed commands, not inserted rows. The result is therefore true whenever
        /// the list is non-empty and no command fails, even if every ScriptID already existed.
        /// </summary>
        private static async Task<bool> readScripts(int pVenueID)
        {
            int saved = 0;

            List<DBScriptInfo> scripts = Scripts.GetScripts();

            var DB = DatabaseHandler.GetDatabaseHandler("");

            try
            {
                foreach (DBScriptInfo script in scripts)
                {
                    string tmpName = script.mName;

                    // A 60-character name is stored as its first 50 characters, and single quotes
                    // are doubled so the SQL literal stays valid.
                    if (tmpName.Length > 50)
                    {
                        tmpName = tmpName.Substring(0, 50);
                    }

                    string cmdStr = "IF NOT EXISTS (SELECT 1 FROM SsScripts WITH (NOLOCK) WHERE ScriptID=" + script.mScriptID +
                        ") BEGIN INSERT INTO SsScripts (ScriptID,Name,ReplicationOnly,Script) VALUES ('" + DBUtils.SQLSetIdStr(script.mScriptID) +
                        "','" + tmpName.Replace("'", "''") + "','" + DatabaseHandler.SQLBoolean(script.mReplicationOnly) +
                        "','" + script.mScript + "') END";

                    DB.CreateCommand(cmdStr);
                    await DB.ExecuteNonQuery();
                    saved++;
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog( pVenueID, LordaliaLogType.eError, "", e);
                throw;
			}
			finally
			{
				DB.Dispose();
			}

            return saved > 0;
        }

        /// <summary>
        /// If the run fails, Success is set to false and Restart stays false from the reset. A
        /// successful run sets Restart to true, and an empty list of stored scripts sets Restart to
        /// false.
        /// </summary>
        private static async Task paintScripts(int pVenueID)
        {
            List<DBScriptInfo> scripts = await SdlDBScripts.LoadScripts();

            if (scripts.Count > 0)
            {
                bool exec = await SdlDBScripts.ExecuteScripts(scripts, pVenueID);

                if (!exec)
                {
                    mResponse.Success = false;
                    return;
                }

                mResponse.Restart = true;
                return;
            }

            mResponse.Restart = false;
        }
    }
}
