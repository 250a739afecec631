using System;
using System.Collections.Generic;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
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
            return SdhQuery.Items("SELECT TerminalNo,Description,RevGroup,Printer FROM SdPOSTerminals WITH (NOLOCK) ORDER BY TerminalNo", SdhTerminal.readTerminal).Result;
        }
    }
}
