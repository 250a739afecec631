using DatabaseHandlers.DatabaseInterface;
using System;

namespace Lordalia.Domain.Interfaces
{
    /// <summary>
    /// The cloud API's own database, for the builders and DAOs of one request.
    /// </summary>
    public interface IDataFactory : IDisposable
    {
        IDatabase Database { get; }
    }
}
