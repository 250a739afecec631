using System;
using DatabaseHandlers;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The venue's lookup lists.
    /// </summary>
    public class Lookup
    {
        /// <summary>
        /// The lookup list whose code is pCode, with all its entries.
        /// </summary>
        public static GarletorLookup GetAllLookups(string pCode, SQLCommandList pSQLCommandList)
        {
            throw new NotImplementedException();
        }
    }
}
