using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The tables of the database and their columns.
    /// </summary>
    public class Tables
    {
        /// <summary>
        /// pValue as an SQL string literal, cut to the length of the column pColumn of pTable.
        /// </summary>
        public static async Task<string> SQLString(string pTable, string pColumn, string pValue)
        {
            throw new NotImplementedException();
        }
    }
}
