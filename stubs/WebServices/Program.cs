// Stand-in for the web services that can't be had here: the company's cloud services
// (PMS2WEB, CRS, MVT, GDS admin, web services, online portal, Garletor API) and the third-party
// services that the parts call over HTTP. A loopback web service that keeps, by route (path and
// query string), what is posted or put there, and answers a read of the route with the last thing
// kept there. It makes up no answer: a route with nothing kept answers 204 with no body, and a
// POST answers the number kept there unless a caller has set the route's answer (a POST to
// /_answers followed by the route: later POSTs to the route answer that body).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace WebServicesStandIn
{
    /// <summary>
    /// Starts the stand-in at the address of the setting Urls (--Urls), by default
    /// http://127.0.0.1:8540, where the property server's settings WebServices:* point.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// What was sent to a route: the body and its content type.
        /// </summary>
        private class Entry
        {
            public byte[] Body;
            public string ContentType;
        }

        public static void Main(string[] pArgs)
        {
            Build(pArgs).Run();
        }

        /// <summary>
        /// The stand-in, built and not yet started (tests start it on a free port: "--Urls",
        /// "http://127.0.0.1:0").
        /// </summary>
        public static WebApplication Build(string[] pArgs)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(pArgs);
            WebApplication app = builder.Build();
            if (string.IsNullOrEmpty(builder.Configuration["Urls"]))
            {
                app.Urls.Add("http://127.0.0.1:8540");
            }
            ConcurrentDictionary<string, List<Entry>> kept = new ConcurrentDictionary<string, List<Entry>>();
            ConcurrentDictionary<string, Entry> answers = new ConcurrentDictionary<string, Entry>();

            app.Run(async pContext =>
            {
                HttpRequest request = pContext.Request;
                string route = (request.PathBase + request.Path).Value.TrimEnd('/').ToLowerInvariant() + request.QueryString.Value;
                List<Entry> entries = kept.GetOrAdd(route, pRoute => new List<Entry>());

                if (HttpMethods.IsPost(request.Method) || HttpMethods.IsPut(request.Method))
                {
                    using (MemoryStream body = new MemoryStream())
                    {
                        await request.Body.CopyToAsync(body);
                        Entry answer;
                        if (route.StartsWith("/_answers/"))
                        {
                            answers[route.Substring("/_answers".Length)] = new Entry { Body = body.ToArray(), ContentType = request.ContentType };
                            return;
                        }
                        int count;
                        lock (entries)
                        {
                            entries.Add(new Entry { Body = body.ToArray(), ContentType = request.ContentType });
                            count = entries.Count;
                        }
                        if (answers.TryGetValue(route, out answer))
                        {
                            pContext.Response.ContentType = answer.ContentType ?? "application/octet-stream";
                            await pContext.Response.Body.WriteAsync(answer.Body);
                            return;
                        }
                        // The answer is the number of things kept at the route, this one included.
                        pContext.Response.ContentType = "application/json";
                        await pContext.Response.WriteAsync(count.ToString());
                    }
                }
                else if (HttpMethods.IsDelete(request.Method))
                {
                    lock (entries)
                    {
                        pContext.Response.StatusCode = entries.Count > 0 ? StatusCodes.Status200OK : StatusCodes.Status204NoContent;
                        entries.Clear();
                    }
                }
                else
                {
                    Entry last;
                    lock (entries)
                    {
                        last = entries.LastOrDefault();
                    }
                    if (last == null)
                    {
                        pContext.Response.StatusCode = StatusCodes.Status204NoContent;
                        return;
                    }
                    pContext.Response.ContentType = last.ContentType ?? "application/octet-stream";
                    await pContext.Response.Body.WriteAsync(last.Body);
                }
            });
            return app;
        }
    }
}
