using System;
using System.Threading.Tasks;

namespace BelraBex
{
    /// <summary>
    /// The next IDs of the tables.
    /// </summary>
    public class SdlSequence
    {
        /// <summary>
        /// Takes the next ID of the sequence pSequenceName.
        /// </summary>
        public static Task<int> GetNextValue(string pSequenceName)
        {
            throw new NotImplementedException();
        }
    }
}
