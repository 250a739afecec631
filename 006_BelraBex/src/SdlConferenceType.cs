using System;

namespace BelraBex
{
    /// <summary>
    /// The venue's conference types (SdlConferenceTypes).
    /// </summary>
    public class SdlConferenceType
    {
        /// <summary>
        /// The name of the conference type pConferenceTypeID.
        /// </summary>
        public static string GetConferenceTypeNameFromID(int pConferenceTypeID)
        {
            throw new NotImplementedException();
        }
    }
}
