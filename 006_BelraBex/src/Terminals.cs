using System;
using System.Collections.Generic;
using DatabaseHandlers;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The venue's point-of-sale terminals.
    /// </summary>
    public class Terminals
    {
        /// <summary>
        /// All the terminals of the venue.
        /// </summary>
        public static List<SdhTerminalModel> GetAllTerminals(SQLCommandList pSQLCommandList)
        {
            throw new NotImplementedException();
        }
    }
}
