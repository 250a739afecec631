using System;

namespace BelraBex
{
    /// <summary>
    /// The expense types.
    /// </summary>
    public class SdlExpenseType
    {
        public static string GetExpenseTypeName(int pExpenseTypeID)
        {
            throw new NotImplementedException();
        }
    }
}
