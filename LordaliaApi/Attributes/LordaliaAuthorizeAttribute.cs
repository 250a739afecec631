/*
 * Authenticates each request before a marked controller action runs. AuthorizedValidation checks
 * x-api-key against the MySettings:ApiKey setting and returns the single x-session-token value.
 * The x-VenueID and x-IsServer headers then choose how a LoginSession is found: from MemoryCacher
 * under a venue-and-token key, or through AuthBuilder (server sessions or user sessions), caching
 * what it finds. The session becomes the request's ClaimsPrincipal and only then does the action
 * run. Any failed check throws UnauthorizedAccessException instead.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Utility;
using Lordalia.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Extensions;

///LordaliaLogType enum is stored at >Infrastructure.Common< library 
using Infrastructure.Common.Enums;
using Lordalia.Api.Services.Interfaces;

namespace Lordalia.Api.Attributes
{
    /// <summary>
    /// Can mark a whole controller or a single action; as an IAsyncActionFilter it wraps the
    /// execution of each action it covers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class LordaliaAuthorizeAttribute : Attribute, IAsyncActionFilter
    {

        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            // Throws unless the API key matches and exactly one x-session-token value is present,
            // so a token header always exists past this line.
            string sessionToken = AuthorizedValidation(context);
            LoginSession session = new LoginSession();
            bool isServer = false;
            // Stays -1 only when x-VenueID is absent, and such a request always ends in
            // UnauthorizedAccessException below.
            int venueID = -1;

            ////this is special session validation for normal users inside the portal
            if (context.HttpContext.Request.Headers.ContainsKey("x-VenueID") &&
                context.HttpContext.Request.Headers.ContainsKey("x-session-token"))
            {
                // Header lookup here compares names case-insensitively, as for x-api-key and
                // x-IsServer.
                var xSessionToken = context.HttpContext.Request.Headers.Where(header => header.Key.ToLower() == "x-session-token".ToLower()).First();
                sessionToken = xSessionToken.Value.FirstOrDefault();

                var xVenueID = context.HttpContext.Request.Headers.Where(header => header.Key.ToLower() == "x-VenueID".ToLower()).First();
                // A missing value converts to 0; a non-numeric or out-of-range value throws
                // FormatException or OverflowException rather than UnauthorizedAccessException.
                venueID = Convert.ToInt32(xVenueID.Value.FirstOrDefault());
            }

            //this is special session validation for exsiting server consumers
            if (context.HttpContext.Request.Headers.ContainsKey("x-IsServer"))
            {
                var xIsServer = context.HttpContext.Request.Headers.First(header => string.Equals(header.Key, "x-IsServer", StringComparison.OrdinalIgnoreCase));

                string xIsServerValue = xIsServer.Value.FirstOrDefault();
                // Only the exact string "1" enables server mode; values such as "true" or " 1"
                // leave it off.
                if (!string.IsNullOrEmpty(xIsServerValue) && xIsServerValue == "1") isServer = true;
            }

            // Sessions are cached by venue and token, so a token is looked up again at another venue.
            string cacheKey = venueID + "_" + sessionToken;

            // Server mode still needs x-VenueID; a server request without it skips both branches
            // and is refused.
            if (isServer && context.HttpContext.Request.Headers.ContainsKey("x-VenueID"))
            {
                var url = cacheKey;

                //check session in cache 
                var objCacheSession = MemoryCacher.GetValue(url) as LoginSession;

                if (objCacheSession != null)
                    session = objCacheSession;
                else
                {
                    // The server session is fetched by this fixed string and the venue, not by the
                    // caller's token; the caller's token is only compared afterwards.
                    string semperchannelToken = "ServerToken";
                    using (var dataFactory = new DataFactory())
                    {
                        IAuth _auth = new AuthBuilder(dataFactory, null);
                        session = _auth.IsServerSessionActiveAttribute(semperchannelToken, venueID);
                        // Comparing before MemoryCacher.Add keeps a session whose token differs
                        // from the caller's out of the cache.
                        if (!IsSessionTokenMatch(session, sessionToken)) throw new UnauthorizedAccessException();
                        MemoryCacher.Add(url, session);
                    }
                }

                // Repeats the comparison so cache hits are checked against the caller's token too.
                if (!IsSessionTokenMatch(session, sessionToken)) throw new UnauthorizedAccessException();
            }
            
            else if (context.HttpContext.Request.Headers.ContainsKey("x-VenueID") &&
                   context.HttpContext.Request.Headers.ContainsKey("x-session-token"))
            {

                //check session in cache 
                var objCacheSession = MemoryCacher.GetValue(cacheKey) as LoginSession;

                if (objCacheSession != null)
                    session = objCacheSession;
                else
                {
                    using (var dataFactory = new DataFactory())
                    {
                        IAuth _auth = new AuthBuilder(dataFactory, null);
                        // The user path looks sessions up by the caller's own token, for example
                        // venue 12 and token "abc", cached as "12_abc".
                        session = _auth.IsSessionActiveAttribute(sessionToken, venueID);
                        // The lookup matches the token and the venue: with no active session
                        // the request is refused and nothing is cached.
                        if (session == null) throw new UnauthorizedAccessException();
                        MemoryCacher.Add(cacheKey, session);
                    }
                }
            }
            else throw new UnauthorizedAccessException();

            // Throws NullReferenceException if any of these properties is null.
            ClaimsIdentity identity = new ClaimsIdentity(new List<Claim> {
                                new Claim(nameof(LoginSession.SessionLordaliaUserID), session.SessionLordaliaUserID.ToString()),
                                new Claim(nameof(LoginSession.SessionLordaliaVenueID), session.SessionLordaliaVenueID.ToString()),
                                new Claim(nameof(LoginSession.Role), session.Role.ToString()),
                                new Claim(nameof(LoginSession.SessionToken), session.SessionToken.ToString()),
                                new Claim(nameof(LoginSession.SessionStatus), session.SessionStatus.ToString()),
                                new Claim(nameof(LoginSession.SessionDateTime), session.SessionDateTime.ToString())
                            });

            ClaimsPrincipal principal = new ClaimsPrincipal(identity);
            // Later code reads these claims by LoginSession property names, such as
            // "SessionLordaliaVenueID".
            context.HttpContext.User = principal;


            // Reached only after every check has passed; an exception above stops the action from
            // running.
            await next();
        }

        /// <summary>
        /// Returns false for a null session, an empty caller token or an empty stored token;
        /// otherwise compares ordinally ignoring case, so "ABC" matches "abc".
        /// </summary>
        private static bool IsSessionTokenMatch(LoginSession session, string sessionToken)
        {
            if (session == null || string.IsNullOrEmpty(sessionToken)) return false;
            string expected = Convert.ToString(session.SessionToken);
            return !string.IsNullOrEmpty(expected) && string.Equals(expected, sessionToken, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks run in order: API key present, a single value, equal to configuration; then
        /// session token present with a single value. The first failure throws.
        /// </summary>
        private string AuthorizedValidation(ActionExecutingContext context)
        {
            if (!context.HttpContext.Request.Headers.ContainsKey("x-api-key")) throw new UnauthorizedAccessException();

            var apiAuthHeader = context.HttpContext.Request.Headers.Where(header => string.Equals(header.Key, "x-api-key", StringComparison.OrdinalIgnoreCase)).First();
            // Refuses both an empty value list and repeated x-api-key values.
            if (apiAuthHeader.Value.Count != 1) throw new UnauthorizedAccessException();

            var _settings = context.HttpContext.RequestServices.GetRequiredService<IConfiguration>();
            var publickey = _settings.GetValue<string>("MySettings:ApiKey");

            // Uses ordinal, case-sensitive string equality; if the setting is missing, publickey
            // is null and any supplied key is refused.
            if (apiAuthHeader.Value.First() != publickey) throw new UnauthorizedAccessException();

            if (!context.HttpContext.Request.Headers.ContainsKey("x-session-token")) throw new UnauthorizedAccessException();

            var HeaderValues = context.HttpContext.Request.Headers.Where(header => string.Equals(header.Key, "x-session-token", StringComparison.OrdinalIgnoreCase)).First();
            if (HeaderValues.Value.Count != 1) throw new UnauthorizedAccessException();

            return HeaderValues.Value.FirstOrDefault();
        }
    }
}
