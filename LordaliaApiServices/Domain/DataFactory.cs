using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Lordalia.Domain.Interfaces;

namespace Lordalia.Domain
{
    /// <summary>
    /// Opens the cloud API's own database through the database layer that the host configures.
    /// </summary>
    public class DataFactory : IDataFactory
    {
        private IDatabase mDatabase;

        public IDatabase Database
        {
            get { return mDatabase ?? (mDatabase = DatabaseHandler.GetDatabaseHandler()); }
        }

        public void Dispose()
        {
            mDatabase?.Dispose();
            mDatabase = null;
        }
    }
}
