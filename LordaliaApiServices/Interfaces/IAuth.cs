using Lordalia.Domain;

namespace Lordalia.Api.Services.Interfaces
{
    /// <summary>
    /// Looks up the active sessions that the authorize attribute lets through.
    /// </summary>
    public interface IAuth
    {
        /// <summary>
        /// The active session with the token pSessionToken at the venue pVenueID, or null.
        /// </summary>
        LoginSession IsSessionActiveAttribute(string pSessionToken, int pVenueID);

        /// <summary>
        /// The newest active session that the server consumers of the venue pVenueID opened under
        /// the role pServerToken, or null.
        /// </summary>
        LoginSession IsServerSessionActiveAttribute(string pServerToken, int pVenueID);
    }
}
