/*
 * Finds an active login session of a venue in the LoginSessions table, either by session token or
 * by a value matched against the Role column, and returns it as a LoginSession or null. Each
 * lookup builds its command and typed parameters on the IDatabase taken from the injected factory.
 * It then hands that prepared database to ReadSession, which executes the command and maps the
 * first row.
 */
using AutoMapper;
using DatabaseHandlers.DatabaseInterface;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain;
using Lordalia.Domain.Interfaces;
using System.Data;
using System.Data.Common;

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// Looks up the active sessions of the cloud API in its LoginSessions table.
    /// </summary>
    public class AuthBuilder : IAuth
    {
        private IDataFactory _context;

        private IMapper _mapper;

        public AuthBuilder(IDataFactory context, IMapper mapper)
        {
            _context = context;
            _mapper = mapper;
        }

        #region Sessions

        /// <summary>
        /// Null unless a row has exactly this token, pVenueID and SessionStatus 1, so a closed
        /// session or one of another venue is refused. There is no ORDER BY, so when several rows
        /// match, which one comes back is up to the database.
        /// </summary>
        public LoginSession IsSessionActiveAttribute(string pSessionToken, int pVenueID)
        {
            IDatabase db = _context.Database;
            db.CreateCommand("SELECT SessionLordaliaUserID, SessionLordaliaVenueID, Role, SessionToken, SessionStatus, SessionDateTime FROM LoginSessions " +
                             "WHERE SessionToken = @SessionToken AND SessionLordaliaVenueID = @VenueID AND SessionStatus = 1");
            db.AddParameter("@SessionToken", DbType.String, pSessionToken);
            db.AddParameter("@VenueID", DbType.Int32, pVenueID);
            return ReadSession(db);
        }

        public LoginSession IsServerSessionActiveAttribute(string pServerToken, int pVenueID)
        {
            IDatabase db = _context.Database;
            // pServerToken is compared with Role, and ordering by SessionDateTime descending makes
            // ReadSession return the latest active session.
            db.CreateCommand("SELECT SessionLordaliaUserID, SessionLordaliaVenueID, Role, SessionToken, SessionStatus, SessionDateTime FROM LoginSessions " +
                             "WHERE Role = @Role AND SessionLordaliaVenueID = @VenueID AND SessionStatus = 1 ORDER BY SessionDateTime DESC");
            db.AddParameter("@Role", DbType.String, pServerToken);
            db.AddParameter("@VenueID", DbType.Int32, pVenueID);
            return ReadSession(db);
        }

        /// <summary>
        /// The first row of the current command as a session, or null when there is none.
        /// </summary>
        private static LoginSession ReadSession(IDatabase pDB)
        {
            // Only the first row is read, and the using block closes the reader on every path.
            // Fields are taken by ordinal, so both SELECTs must keep this column order.
            using (DbDataReader reader = pDB.ExecuteReader(true).GetAwaiter().GetResult())
            {
                if (!reader.Read()) return null;
                return new LoginSession
                {
                    SessionLordaliaUserID = pDB.SQLGetInt(reader, 0).Result,
                    SessionLordaliaVenueID = pDB.SQLGetInt(reader, 1).Result,
                    Role = pDB.SQLGetString(reader, 2).Result,
                    SessionToken = pDB.SQLGetString(reader, 3).Result,
                    SessionStatus = pDB.SQLGetBoolean(reader, 4).Result,
                    SessionDateTime = pDB.SQLGetDateTime(reader, 5).Result
                };
            }
        }

        #endregion
    }
}
