/*
 * Reads and writes venue account rows in the shared accounts table, whose real name always comes
 * from SdlCache.GetSharedTableName, and answers small lookups about them. Load maps a fixed column
 * list by ordinal into SdlAccountModel and can also pull each contact through SdlContact.Load.
 * Save inserts or updates the same columns and then calls Load, so the caller gets back what the
 * database now holds. GetAccountName blocks on GetName, and GetAgentRateData runs synchronously
 * from start to finish. Every read uses NOLOCK.
 */
using Infrastructure.Common.Structs;
using System.Collections.Generic;
using System;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The venue's accounts (companies and debtors).
    /// </summary>
    public class SdlAccount
    {
        /// <summary>
        /// Loads the account pAccountID.
        /// </summary>
        public static async Task<SdlAccountModel> Load(int pAccountID, bool pLoadContacts = false)
        {
            // Ordinals 0 to 11 follow the SELECT list in order, so adding or moving a column means
            // renumbering the mapping below. The null check that follows covers an id that matches
            // no row.
            SdlAccountModel lAccount = await SdhQuery.First("SELECT AccountID,AccountTypeID,Name,AccountNumber,ContactID,VATRegNo,Comment,IsActive,Email,BuyerInvoiceType,TelNumberWork,FaxNumberWork FROM " +
                SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID=@AccountID", async (DB, SQLdta) => new SdlAccountModel
                {
                    AccountID = await DB.SQLGetId(SQLdta, 0),
                    AccountTypeID = await DB.SQLGetId(SQLdta, 1),
                    Name = await DB.SQLGetString(SQLdta, 2),
                    AccountNumber = await DB.SQLGetString(SQLdta, 3),
                    ContactID = await DB.SQLGetId(SQLdta, 4),
                    VATRegNo = await DB.SQLGetString(SQLdta, 5),
                    Comment = await DB.SQLGetString(SQLdta, 6),
                    IsActive = await DB.SQLGetBoolean(SQLdta, 7),
                    EmailAddress = await DB.SQLGetString(SQLdta, 8),
                    BuyerInvoiceType = await DB.SQLGetInt(SQLdta, 9),
                    TelNo = await DB.SQLGetString(SQLdta, 10),
                    FaxNo = await DB.SQLGetString(SQLdta, 11)
                }, null, "@AccountID", pAccountID);
            // Contacts are loaded only when asked for and only when the account was found.
            // Otherwise Contacts keeps whatever value the model starts with.
            if (lAccount != null && pLoadContacts)
            {
                // A fresh list is assigned, so an account with no contacts comes back with an
                // empty list rather than null.
                lAccount.Contacts = new List<SdlContactModel>();
                // Each id gets its own SdlContact.Load, awaited one after another in ContactID
                // order. An account with N contacts costs N+1 queries.
                foreach (int lContactID in await SdhQuery.Items("SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE AccountID=@AccountID ORDER BY ContactID",
                    (DB, SQLdta) => DB.SQLGetId(SQLdta, 0), "@AccountID", pAccountID)) lAccount.Contacts.Add(await SdlContact.Load(lContactID));
            }
            // Null when no account matched pAccountID.
            return lAccount;
        }

        /// <summary>
        /// The name of the account pAccountID.
        /// </summary>
        public static string GetAccountName(int pAccountID)
        {
            // Blocks the calling thread until the async GetName finishes. It uses no caller
            // connection or transaction.
            return GetName(pAccountID).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The main contact of the account pAccountID.
        /// </summary>
        public static async Task<SdlContactModel> GetMainContact(int pAccountID)
        {
            int lContactID;
            // The account's own contact, else the first contact that belongs to the account.
            lContactID = DBUtils.SQLGetObjectZeroId(await SdhQuery.Scalar("SELECT ISNULL((SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID=@AccountID)," +
                "(SELECT MIN(ContactID) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE AccountID=@AccountID))", "@AccountID", pAccountID));
            // Only an id above zero is loaded. Otherwise the method returns null without another
            // query.
            return lContactID > 0 ? await SdlContact.Load(lContactID) : null;
        }

        /// <summary>
        /// The name of the account pAccountID.
        /// </summary>
        public static async Task<string> GetName(int pAccountID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            // Passing pDB and pDBTran lets the lookup run on the caller's connection and
            // transaction, so it can read rows that transaction has not yet committed.
            return DBUtils.SQLObjectGetString(await SdhQuery.Scalar("SELECT Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID=@AccountID", pDB, pDBTran, "@AccountID", pAccountID));
        }

        /// <summary>
        /// Fills pRatesDetails with the agent rates of the account pAccountID: AccountName,
        /// RateName, Commission, the default contact, UserName and Link.
        /// </summary>
        public static void GetAgentRateData(int pAccountID, ref DataTable pRatesDetails)
        {
            // The handler is disposed when the using block ends, after the reader below has been
            // fully consumed.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                string lAccounts = SdlCache.GetSharedTableName("SdAccounts");
                // One row per SxAccountRates link for the account. The contact name is joined with
                // a space and nulls count as empty, so a contact with only a first name gives that
                // name plus a trailing space. The LEFT JOIN keeps rates that have no name row,
                // with RateName null.
                DB.CreateCommand("SELECT A.Name AS AccountName,R.Name AS RateName,A.Commission," +
                    "(SELECT ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,'') FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=A.ContactID) AS DefaultContact," +
                    "A.UserName,A.Link FROM SxAccountRates X WITH (NOLOCK) INNER JOIN " + lAccounts + " A WITH (NOLOCK) ON A.AccountID=X.AccountID " +
                    "LEFT JOIN SdlRateNames R WITH (NOLOCK) ON R.RateNameID=X.RateNameID WHERE X.AccountID=@AccountID ORDER BY R.Name");
                // This is the only value passed as a parameter. The table names are spliced into
                // the text.
                DB.AddParameter("@AccountID", DbType.Int32, pAccountID);
                DataTable lTable = new DataTable();
                // The reader is read in full into lTable and closed before the out value is set.
                using (DbDataReader SQLdta = DB.ExecuteReader(true).GetAwaiter().GetResult())
                {
                    lTable.Load(SQLdta);
                }
                // pRatesDetails is replaced, not appended to, so anything the caller put in it is
                // discarded.
                pRatesDetails = lTable;
            }
        }

        /// <summary>
        /// Saves the account.
        /// </summary>
        public static async Task<SdlAccountModel> Save(SdlAccountModel pAccount, int pActiveUserID)
        {
            // The sequence is keyed by the resolved table name, the same name the INSERT writes
            // to.
            string lTable = SdlCache.GetSharedTableName("SdAccounts");
            // Any id of zero or below, such as an unsaved model, is treated as a new account.
            bool lIsNew = pAccount.AccountID <= 0;
            // The new id is written onto pAccount before the INSERT runs, so the caller's object
            // already carries it when the statement executes.
            if (lIsNew) pAccount.AccountID = await SdlSequence.GetNextValue(lTable);
            // Null strings are sent as DBNull, so their columns become NULL rather than empty. The
            // UPDATE sets every listed column, so a field left null on the model clears the stored
            // value.
            await SdhQuery.Execute(lIsNew
                ? "INSERT INTO " + lTable + " (AccountID,AccountTypeID,Name,AccountNumber,ContactID,VATRegNo,Comment,IsActive,Email,BuyerInvoiceType,TelNumberWork,FaxNumberWork) VALUES (@AccountID,@AccountTypeID,@Name,@AccountNumber,@ContactID,@VATRegNo,@Comment,@IsActive,@Email,@BuyerInvoiceType,@TelNo,@FaxNo)"
                : "UPDATE " + lTable + " SET AccountTypeID=@AccountTypeID,Name=@Name,AccountNumber=@AccountNumber,ContactID=@ContactID,VATRegNo=@VATRegNo,Comment=@Comment,IsActive=@IsActive,Email=@Email,BuyerInvoiceType=@BuyerInvoiceType,TelNumberWork=@TelNo,FaxNumberWork=@FaxNo WHERE AccountID=@AccountID", "@AccountID", pAccount.AccountID, "@AccountTypeID", SdhTransaction.dbID(pAccount.AccountTypeID), "@Name", (object)pAccount.Name ?? DBNull.Value, "@AccountNumber", (object)pAccount.AccountNumber ?? DBNull.Value, "@ContactID", SdhTransaction.dbID(pAccount.ContactID), "@VATRegNo", (object)pAccount.VATRegNo ?? DBNull.Value, "@Comment", (object)pAccount.Comment ?? DBNull.Value, "@IsActive", pAccount.IsActive, "@Email", (object)pAccount.EmailAddress ?? DBNull.Value, "@BuyerInvoiceType", pAccount.BuyerInvoiceType, "@TelNo", (object)pAccount.TelNo ?? DBNull.Value, "@FaxNo", (object)pAccount.FaxNo ?? DBNull.Value);
            // The reload calls Load without pLoadContacts, so the returned model has no contacts
            // filled in.
            return await Load(pAccount.AccountID);
        }

        /// <summary>
        /// The accounts without a valid accounting code.
        /// </summary>
        public static Task<List<string>> GetInValidPastelAccounts(int pReconID, bool pIsDayEnd)
        {
            // The accounts that have transactions in the day end (or month end) pReconID and no
            // account number to export them under.
            return SdhQuery.Items("SELECT A.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE ISNULL(A.AccountNumber,'')='' AND EXISTS (SELECT 1 FROM SdTransactions T WITH (NOLOCK) WHERE T.AccountID=A.AccountID AND T." +
                (pIsDayEnd ? "SalesReconID" : "MonthEndID") + "=@ReconID) ORDER BY A.Name", (DB, SQLdta) => DB.SQLGetString(SQLdta, 0), "@ReconID", pReconID);
        }

        /// <summary>
        /// The account numbers that more than one account has.
        /// </summary>
        public static Task<List<string>> GetDuplicateAccNumbers()
        {
            // Blank or null numbers are ignored, and each duplicated number appears once, in
            // sorted order.
            return SdhQuery.Items("SELECT AccountNumber FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE ISNULL(AccountNumber,'')<>'' GROUP BY AccountNumber HAVING COUNT(AccountID)>1 ORDER BY AccountNumber",
                (DB, SQLdta) => DB.SQLGetString(SQLdta, 0));
        }
    }
}
