using System;

namespace Lordalia.Domain
{
    /// <summary>
    /// A user's session of the cloud API at one venue, as the LoginSessions table holds it.
    /// </summary>
    public class LoginSession
    {
        public int SessionLordaliaUserID { get; set; }

        public int SessionLordaliaVenueID { get; set; }

        public string Role { get; set; }

        public string SessionToken { get; set; }

        /// <summary>
        /// True while the session is active.
        /// </summary>
        public bool SessionStatus { get; set; }

        public DateTime SessionDateTime { get; set; }
    }
}
