using DatabaseHandlers.DatabaseInterface;
using Lordalia.Domain.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Lordalia.Api.Services.DAO
{
    /// <summary>
    /// Reads the hosted companies' web-service addresses from the cloud API's DatabaseConfig table.
    /// </summary>
    public class DatabaseConfigDao : IDisposable
    {
        private IDataFactory _context;

        public DatabaseConfigDao(IDataFactory context)
        {
            _context = context;
        }

        /// <summary>
        /// The company's row: its address (apiValue), API user (apiName) and key (keyValue).
        /// </summary>
        public DataTable Get(int companyCode)
        {
            IDatabase db = _context.Database;
            db.CreateCommand("SELECT apiValue, apiName, keyValue FROM DatabaseConfig WHERE CompanyCode = @CompanyCode");
            db.AddParameter("@CompanyCode", DbType.Int32, companyCode);
            DataTable table = new DataTable();
            using (DbDataAdapter adapter = db.CreateAdapter().GetAwaiter().GetResult())
            {
                adapter.Fill(table);
            }
            return table;
        }

        /// <summary>
        /// The codes of every company that the table holds.
        /// </summary>
        public IEnumerable<int> GetHostedIDs()
        {
            IDatabase db = _context.Database;
            db.CreateCommand("SELECT CompanyCode FROM DatabaseConfig ORDER BY CompanyCode");
            List<int> ids = new List<int>();
            using (DbDataReader reader = db.ExecuteReader(true).GetAwaiter().GetResult())
            {
                while (reader.Read())
                {
                    ids.Add(db.SQLGetInt(reader, 0).Result);
                }
            }
            return ids;
        }

        public void Dispose()
        {
            _context = null;
        }
    }
}
