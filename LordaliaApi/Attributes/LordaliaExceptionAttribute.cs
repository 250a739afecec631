/*
 * Handles exceptions thrown by MVC actions: it logs each one with the request's venue ID and
 * display URL, and replaces the response with a 500 JSON body built from the exception. Exceptions
 * whose message contains a specific connection-failure phrase are not logged. If building the body
 * fails, the result stays unset and the base filter runs as usual.
 */
using Infrastructure.Common.Enums;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Utility;
using System;

namespace Lordalia.Api.Attributes
{
    class LordaliaExceptionAttribute : ExceptionFilterAttribute
    {
        public override void OnException(ExceptionContext context)
        {
            int venueID = 0;
            if (context.HttpContext.Request.Headers.TryGetValue("x-VenueID", out StringValues venueIdValue))
            {
                // Missing or unparsable values leave 0; several header values join into one string
                // such as "12,13", which fails to parse.
                int.TryParse(venueIdValue, out venueID);
            }


            // Contains is ordinal and case-sensitive, so the phrase must match exactly to skip
            // logging.
            if (!context.Exception.Message.Contains("connection attempt failed because the connected party did not properly respond"))
            {
                LoggerService.WriteLog(venueID, LordaliaLogType.Exception, UriHelper.GetDisplayUrl(context.HttpContext.Request), context.Exception);
            }


            try
            {
                // Round-trips the exception through JSON to copy its fields into
                // LordaliaException.
                var convertedEx = JsonConvert.DeserializeObject<CommunicationWrapper.LordaliaException>(JsonConvert.SerializeObject(context.Exception));
                // Treats the outer message as JSON for a nested LordaliaException; a message that
                // isn't JSON throws here and the empty catch leaves context.Result unset.
                convertedEx.InnerException = JsonConvert.DeserializeObject<CommunicationWrapper.LordaliaException>(convertedEx.Message);
                convertedEx.Message = null;
                context.Result = new JsonResult(convertedEx)
                {
                    StatusCode = 500,
                };
            }
            catch { }
            base.OnException(context);
        }
    }
}
