using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// The next IDs of the tables: each table's sequence Seq_<table>, with SsSequences kept in
    /// step.
    /// </summary>
    public class SdlSequence
    {
        /// <summary>
        /// Takes the next ID of the table pSequenceName (a shared table's name may be qualified).
        /// </summary>
        public static Task<int> GetNextValue(string pSequenceName)
        {
            return GetNextValue(pSequenceName, null, null);
        }

        /// <summary>
        /// Takes the next ID of the table pSequenceName on pDB, inside pDBTran when one is given.
        /// </summary>
        internal static async Task<int> GetNextValue(string pSequenceName, IDatabase pDB, DbTransaction pDBTran)
        {
            string lTable = pSequenceName.Substring(pSequenceName.LastIndexOf('.') + 1).Trim('[', ']');
            int lID = Convert.ToInt32(await SdhQuery.Scalar("SELECT NEXT VALUE FOR [Seq_" + lTable + "]", pDB, pDBTran));
            await SdhQuery.Execute("UPDATE SsSequences SET NextValue = @NextValue WHERE TableName = @TableName", pDB, pDBTran, "@NextValue", lID + 1, "@TableName", lTable);
            return lID;
        }
    }
}
