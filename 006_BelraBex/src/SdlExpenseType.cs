using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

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
        /// The expense types of the venue.
        /// </summary>
        public static Task<List<SdlExpenseTypeModel>> LoadAll(bool pActiveOnly)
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

        /// <summary>
        /// The IDs of the expense types that are payments, as an SQL list "(..)".
        /// </summary>
        public static string GetExpensePayments()
        {
            throw new NotImplementedException();
        }
    }
}
