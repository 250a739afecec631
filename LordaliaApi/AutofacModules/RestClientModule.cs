/*
 * Registers an Autofac factory delegate that builds a new CommunicationWrapper from an
 * IHttpClientFactory, an API URL and a venue ID each time it is invoked. An empty or null URL
 * throws ArgumentNullException. A positive venue ID, such as 7, adds the header x-VenueID: 7,
 * matching the header the authorize filter reads. Zero or negative IDs pass null headers.
 */
using Autofac;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services;
using System;
using System.Collections.Generic;

namespace Lordalia.Api.AutofacModules
{
    public class RestClientModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register<Func<System.Net.Http.IHttpClientFactory, string, int, ICommunicationWrapper>>(c =>
            {
                return (httpClientFactory, apiUrl, venueID) =>
                {
                    if (string.IsNullOrEmpty(apiUrl))
                    {
                        throw new ArgumentNullException(nameof(apiUrl));
                    }

                    Dictionary<string, string> customHeaders = null;
                    if (venueID > 0)
                    {
                        customHeaders = new Dictionary<string, string>
                        {
                            { "x-VenueID", venueID.ToString() }
                        };
                    }


                    return new CommunicationWrapper(httpClientFactory, apiUrl, venueID, customHeaders);
                };
            });
        }
    }
}
