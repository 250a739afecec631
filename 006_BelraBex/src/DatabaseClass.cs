using System;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// A connection to a named database that runs queries whose parameters are the properties of
    /// an object.
    /// </summary>
    public class DatabaseClass : IDisposable
    {
        /// <summary>
        /// Opens the database pConnectionName.
        /// </summary>
        public DatabaseClass(string pConnectionName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs pSQL with a parameter for each property of pParameters and returns its reader.
        /// </summary>
        public async Task<DbDataReader> LoadDataReaderfinal(string pSQL, object pParameters)
        {
            throw new NotImplementedException();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }
    }
}
