using System;
using System.Data;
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
        public static async Task<int> GetNextValue(string pSequenceName)
        {
            string lTable = pSequenceName.Substring(pSequenceName.LastIndexOf('.') + 1).Trim('[', ']');
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT NEXT VALUE FOR [Seq_" + lTable + "]");
                int lID = Convert.ToInt32(await DB.ExecuteScalar());
                DB.CreateCommand("UPDATE SsSequences SET NextValue = @NextValue WHERE TableName = @TableName");
                DB.AddParameter("@NextValue", DbType.Int32, lID + 1);
                DB.AddParameter("@TableName", DbType.String, lTable);
                await DB.ExecuteNonQuery();
                return lID;
            }
        }
    }
}
