using System.Collections.Generic;
using Infrastructure.Common.Models;
using System;
using System.Threading.Tasks;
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
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the contact pContactID.
        /// </summary>
        public static async Task<SdlContactModel> Load(int pContactID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The first name and surname of the contact pContactID.
        /// </summary>
        public static async Task<string> GetNameSurname(int pContactID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the contact pContactID.
        /// </summary>
        public static async Task<SdlContactModel> getContact(int pContactID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The title and surname of the contact pContactID.
        /// </summary>
        public static async Task<string> GetTitleSurname(int pContactID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The name that a contact is shown by.
        /// </summary>
        public static string ContactDisplayName(SdlContactModel pContact)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The title, first name and surname of the contact pContactID.
        /// </summary>
        public static async Task<string> GetTitleNameSurname(int pContactID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The first name of the contact pContactID.
        /// </summary>
        public static async Task<string> GetFirstName(int pContactID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The surname of the contact pContactID.
        /// </summary>
        public static async Task<string> GetLastName(int pContactID)
        {
            throw new NotImplementedException();
        }
    }
}
