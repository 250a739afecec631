using Infrastructure.Common.Utilities;
using Microsoft.Win32;
using Lordalia.Api.Services.DAO;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Api.Services.Utility;
using Lordalia.Domain.Interfaces;
using System.Collections.Generic;
using System.Data;

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// Resolves which web-service base address to use for a company. Sources are tried in this
    /// order: cache, development machine, hosted database, then the 32-bit and 64-bit registry
    /// views, ending with a localhost default.
    /// </summary>
    public class DatabaseConfigManagerBuilder : IDatabaseConfigManagerBuilder
    {
        private IDataFactory _context;

        public DatabaseConfigManagerBuilder(IDataFactory context)
        {
            _context = context;
        }

        /// <summary>
        /// Callers index [0], so each branch is expected to add exactly one entry. The hosted
        /// branch may add none if the database has no row for the company.
        /// </summary>
        public List<DatabaseConfigManager> GetUrls(int companyCode)
        {
            List<DatabaseConfigManager> ret = new List<DatabaseConfigManager>();

            string key = $"url_{companyCode}";
            // The cache holds a single config under "url_{companyCode}", for example "url_42"; a
            // hit skips every other source.
            if (MemoryCacher.GetValue(key) is DatabaseConfigManager cfg)
            {
                ret = new List<DatabaseConfigManager>(1) { cfg };
            }
            else if (Methods.IsLordaliaDevelopmentPC())
            {
                // Development-machine and registry results are not cached, so they are looked up
                // again on every call.
                ret.Add(new DatabaseConfigManager() { ApiPath = "http://localhost:8523/LordaliaServer/Web/" });
            }
            else if (Methods.IsHosted())
            {
                using (DatabaseConfigDao dao = new DatabaseConfigDao(_context))
                {
                    using (DataTable dt = dao.Get(companyCode))
                    {
                        // Only the first row is used, and columns are read by name as strings; a
                        // DBNull value becomes an empty string.
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            ret.Add(new DatabaseConfigManager() { ApiPath = dt.Rows[0]["apiValue"].ToString(), ApiUsr = dt.Rows[0]["apiName"].ToString(), ApiPwd = dt.Rows[0]["keyValue"].ToString() });
                        }
                    }
                }
                // When no row came back nothing is stored for that company. Only the hosted branch
                // caches its result.
                if (ret.Count > 0)
                    MemoryCacher.Add(key, ret[0], null);
            }
            else
            {
                // The 32-bit view is tried first so that installs under WOW6432Node are found on
                // 64-bit Windows. The key path embeds the company code, for example LO42. The key
                // is opened read-only. Off Windows there is no registry, and the localhost default
                // is used.
                using (RegistryKey key1 = !System.OperatingSystem.IsWindows() ? null : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey($"SOFTWARE\\Lordalia\\LO{companyCode}\\Server", false))
                {
                    if (key1 != null)
                    {
                        object retObj = key1.GetValue("WEBAPIURL");
                        // The "/LordaliaServer/Web/" suffix is appended to the stored value. A
                        // value that already ends in "/" therefore produces a double slash. A key
                        // with no WEBAPIURL value gives null and fails on ToString.
                        ret.Add(new DatabaseConfigManager() { ApiPath = retObj.ToString() + "/LordaliaServer/Web/" });
                    }
                    else
                    {
                        using (RegistryKey key2 = !System.OperatingSystem.IsWindows() ? null : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey($"SOFTWARE\\Lordalia\\LO{companyCode}\\Server", false))
                        {
                            if (key2 != null)
                            {
                                object retObj = key2.GetValue("WEBAPIURL");
                                ret.Add(new DatabaseConfigManager() { ApiPath = retObj.ToString() + "/LordaliaServer/Web/" });
                            }
                            else
                            {
                                // Falls back to the same localhost address as a development
                                // machine when neither registry view has the key.
                                ret.Add(new DatabaseConfigManager() { ApiPath = "http://localhost:8523/LordaliaServer/Web/" });
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Drops the cached entry first so the check rereads the source instead of trusting a stale
        /// cache. In hosted mode this also refreshes the cache as a side effect.
        /// </summary>
        public bool HasValidUrl(int companyCode)
        {
            MemoryCacher.Delete($"url_{companyCode}");
            // An empty or null ApiPath counts as invalid. In hosted mode, a missing database row
            // also counts as invalid.
            List<DatabaseConfigManager> urls = GetUrls(companyCode);
            return urls.Count > 0 && !string.IsNullOrEmpty(urls[0].ApiPath);
        }

        public IEnumerable<int> GetHostedIDs()
        {
            // The DAO is disposed after GetHostedIDs returns. If that result is lazily evaluated,
            // enumerating it later would run against a disposed DAO.
            using (DatabaseConfigDao dao = new DatabaseConfigDao(_context))
            {
                return dao.GetHostedIDs();
            }
        }
    }
}
