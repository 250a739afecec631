using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The point-of-sale terminals.
    /// </summary>
    public class SdhTerminal
    {
        public static Task<SdhTerminalModel> Load(int pTerminalID)
        {
            throw new NotImplementedException();
        }
    }
}
