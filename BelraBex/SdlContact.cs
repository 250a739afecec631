/*
 * Reads guest contacts and their names from the shared SdContacts table, and stores survey
 * results. Load maps one row to a model by column position, and getContact only wraps it. The name
 * helpers all call getName with flags that choose which of title, first name and surname to join.
 * ContactDisplayName builds a similar name from a model already in memory, without querying.
 */
using System.Collections.Generic;
using Infrastructure.Common.Models;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public class SdlContact
    {
        /// <summary>
        /// Stores a guest's survey result.
        /// </summary>
        public static async Task AddSurvey(Survey pSurvey)
        {
            // Link and Source are sent as DBNull when null, so those columns get SQL NULL; the
            // other values are passed as they are.
            await SdhQuery.Execute("INSERT INTO SdContactSurveys (VenueID,ContactID,ReservationID,Link,CompletedDate,Result1,Result2,Result3,Source) VALUES (@VenueID,@ContactID,@ReservationID,@Link,@CompletedDate,@Result1,@Result2,@Result3,@Source)",
                "@VenueID", pSurvey.VenueID, "@ContactID", pSurvey.ContactID, "@ReservationID", pSurvey.ReservationID, "@Link", (object)pSurvey.Link ?? DBNull.Value, "@CompletedDate", pSurvey.CompletedDate, "@Result1", pSurvey.Result1, "@Result2", pSurvey.Result2, "@Result3", pSurvey.Result3, "@Source", (object)pSurvey.Source ?? DBNull.Value);
        }

        /// <summary>
        /// Loads the contact pContactID.
        /// </summary>
        public static Task<SdlContactModel> Load(int pContactID)
        {
            // The table name comes from SdlCache.GetSharedTableName. The reader indexes below
            // follow the column order of this SELECT, so adding or moving a column means
            // renumbering them. Column 1, VenueID, goes to the model's constructor instead of the
            // initializer.
            return SdhQuery.First("SELECT ContactID,VenueID,EmailAddress,BuyerInvoiceType,FirstName,LastName,CountryID,TelNumberWork,FaxNumberWork,TitleID,TelNumberCell,TelNumberHome,Comment," +
                "AddressPostalCntry,AddressPostalProv,AddressPostalCity,AddressPostalAddress,AddressPostalCode,AddressHomeCntry,AddressHomeProv,AddressHomeCity,AddressHomeAddress,AddressHomeCode FROM " +
                SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE ContactID=@ContactID",
                async (DB, SQLdta) => new SdlContactModel(await DB.SQLGetId(SQLdta, 1))
                {
                    ContactID = await DB.SQLGetId(SQLdta, 0),
                    EmailAddress = await DB.SQLGetString(SQLdta, 2),
                    BuyerInvoiceType = await DB.SQLGetInt(SQLdta, 3),
                    Firstname = await DB.SQLGetString(SQLdta, 4),
                    Lastname = await DB.SQLGetString(SQLdta, 5),
                    CountryID = await DB.SQLGetId(SQLdta, 6),
                    TelNumberWork = await DB.SQLGetString(SQLdta, 7),
                    FaxNumberWork = await DB.SQLGetString(SQLdta, 8),
                    TitleID = await DB.SQLGetId(SQLdta, 9),
                    TelNumberCell = await DB.SQLGetString(SQLdta, 10),
                    TelNumberHome = await DB.SQLGetString(SQLdta, 11),
                    Comment = await DB.SQLGetString(SQLdta, 12),
                    AddressPostalCntry = await DB.SQLGetString(SQLdta, 13),
                    AddressPostalProv = await DB.SQLGetString(SQLdta, 14),
                    AddressPostalCity = await DB.SQLGetString(SQLdta, 15),
                    AddressPostalAddress = await DB.SQLGetString(SQLdta, 16),
                    AddressPostalCode = await DB.SQLGetString(SQLdta, 17),
                    AddressHomeCntry = await DB.SQLGetString(SQLdta, 18),
                    AddressHomeProv = await DB.SQLGetString(SQLdta, 19),
                    AddressHomeCity = await DB.SQLGetString(SQLdta, 20),
                    AddressHomeAddress = await DB.SQLGetString(SQLdta, 21),
                    AddressHomeCode = await DB.SQLGetString(SQLdta, 22)
                }, null, "@ContactID", pContactID);
        }

        /// <summary>
        /// Loads the contact pContactID.
        /// </summary>
        public static async Task<SdlContactModel> getContact(int pContactID)
        {
            // Gives the same result as Load; awaiting only adds another task around it.
            return await Load(pContactID);
        }

        /// <summary>
        /// The title, first name and surname of pContactID, each left out when empty or not asked for.
        /// </summary>
        private static Task<string> getName(int pContactID, bool pTitle, bool pFirstName, bool pLastName)
        {
            // The title name comes from a subquery on SdlTitles by the contact's TitleID, so
            // column 0 is NULL when no title row matches.
            return SdhQuery.First("SELECT (SELECT T.Name FROM SdlTitles T WITH (NOLOCK) WHERE T.TitleID=C.TitleID),C.FirstName,C.LastName FROM " +
                SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=@ContactID", async (DB, SQLdta) =>
            {
                // Parts are collected in the fixed order title, first name, surname, whichever
                // flags are set.
                List<string> lParts = new List<string>();
                if (pTitle) lParts.Add((await DB.SQLGetString(SQLdta, 0)).Trim());
                if (pFirstName) lParts.Add((await DB.SQLGetString(SQLdta, 1)).Trim());
                if (pLastName) lParts.Add((await DB.SQLGetString(SQLdta, 2)).Trim());
                // Dropping empty parts keeps the join from leaving double or edge spaces. With all
                // flags set, title "Mr", first name "" and surname "Smith" give "Mr Smith", not
                // "Mr  Smith".
                lParts.RemoveAll(string.IsNullOrEmpty);
                return string.Join(" ", lParts);
            }, "", "@ContactID", pContactID);
        }

        /// <summary>
        /// The first name and surname of the contact pContactID.
        /// </summary>
        public static async Task<string> GetNameSurname(int pContactID)
        {
            // The flags are false, true, true: first name and surname, with no title.
            return await getName(pContactID, false, true, true);
        }

        /// <summary>
        /// The title and surname of the contact pContactID.
        /// </summary>
        public static async Task<string> GetTitleSurname(int pContactID)
        {
            // The flags are true, false, true: title and surname, leaving out the first name.
            return await getName(pContactID, true, false, true);
        }

        /// <summary>
        /// The name that a contact is shown by.
        /// </summary>
        public static string ContactDisplayName(SdlContactModel pContact)
        {
            // A null contact gives an empty string rather than an exception.
            if (pContact == null) return "";
            // Null names count as empty, and the outer Trim removes the joining space when one
            // part is empty. A null first name with surname "Smith" gives "Smith".
            return ((pContact.Firstname ?? "").Trim() + " " + (pContact.Lastname ?? "").Trim()).Trim();
        }

        /// <summary>
        /// The title, first name and surname of the contact pContactID.
        /// </summary>
        public static async Task<string> GetTitleNameSurname(int pContactID)
        {
            // All three flags are set: title, first name and surname.
            return await getName(pContactID, true, true, true);
        }

        /// <summary>
        /// The first name of the contact pContactID.
        /// </summary>
        public static async Task<string> GetFirstName(int pContactID)
        {
            // Only the first-name flag is set.
            return await getName(pContactID, false, true, false);
        }

        /// <summary>
        /// The surname of the contact pContactID.
        /// </summary>
        public static async Task<string> GetLastName(int pContactID)
        {
            // Only the surname flag is set.
            return await getName(pContactID, false, false, true);
        }
    }
}
