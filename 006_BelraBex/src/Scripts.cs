using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The database scripts that ship with the program.
    /// </summary>
    public class Scripts
    {
        public static List<DBScriptInfo> GetScripts()
        {
            throw new NotImplementedException();
        }
    }
}
