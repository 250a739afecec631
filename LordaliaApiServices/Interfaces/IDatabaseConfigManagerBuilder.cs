using Lordalia.Api.Services.Models.Manager;
using System.Collections.Generic;

namespace Lordalia.Api.Services.Interfaces
{
    /// <summary>
    /// Resolves the web-service address of a company's property server.
    /// </summary>
    public interface IDatabaseConfigManagerBuilder
    {
        List<DatabaseConfigManager> GetUrls(int companyCode);

        bool HasValidUrl(int companyCode);

        IEnumerable<int> GetHostedIDs();
    }
}
