namespace BelraBex
{
    /// <summary>
    /// The names of the databases that the settings point at.
    /// </summary>
    public static class ConfigResolver
    {
        private static string mAuthDB = "";
        private static string mMerchantDBName = "";

        /// <summary>
        /// Takes the names from the host's settings (Databases:AuthPrefix, Databases:Merchant).
        /// </summary>
        public static void Configure(string pAuthDB, string pMerchantDBName)
        {
            mAuthDB = pAuthDB ?? "";
            mMerchantDBName = pMerchantDBName ?? "";
        }

        /// <summary>
        /// The prefix of the authorisation database's connection name.
        /// </summary>
        public static string auth_db
        {
            get { return mAuthDB; }
        }

        /// <summary>
        /// The name of the merchant database.
        /// </summary>
        public static string MerchantDBName
        {
            get { return mMerchantDBName; }
        }
    }
}
