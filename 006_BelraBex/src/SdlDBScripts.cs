using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The database scripts kept in SsScripts and the metadata update.
    /// </summary>
    public class SdlDBScripts
    {
        public static Task DoMetaUpdate(int pVenueID)
        {
            throw new NotImplementedException();
        }

        public static Task<List<DBScriptInfo>> LoadScripts()
        {
            throw new NotImplementedException();
        }

        public static Task<bool> ExecuteScripts(List<DBScriptInfo> pScripts, int pVenueID)
        {
            throw new NotImplementedException();
        }
    }
}
