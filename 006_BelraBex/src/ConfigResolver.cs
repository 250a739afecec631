using System;

namespace BelraBex
{
    /// <summary>
    /// The names of the databases that the settings point at.
    /// </summary>
    public static class ConfigResolver
    {
        /// <summary>
        /// The prefix of the authorisation database's connection name.
        /// </summary>
        public static string auth_db
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The name of the merchant database.
        /// </summary>
        public static string MerchantDBName
        {
            get { throw new NotImplementedException(); }
        }
    }
}
