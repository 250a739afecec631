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

        /// <summary>
        /// The description of the expense type pExpenseTypeID.
        /// </summary>
        public static string GetExpenseTypeDescription(int pExpenseTypeID)
        {
            throw new NotImplementedException();
        }
    }
}
