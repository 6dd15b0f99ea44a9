/*
 * Pairs a change response with a browser link to that change, built once in the constructor from
 * the instance base URL and the change number.
 */
using System;
using Microsoft.AspNetCore.Http.Extensions;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model
{
    public class ChangeWithLink
    {
        public ChangeWithLink(ServiceNowChangeResponsePayload serviceNowChangeResponsePayload, string baseUrl)
        {
            // The payload must be assigned before BuildLink runs, because BuildLink reads its
            // Number; a null Number makes it throw.
            ServiceNowChangeResponsePayload = serviceNowChangeResponsePayload;
            ChangeLink = BuildLink(baseUrl);
        }

        public ServiceNowChangeResponsePayload ServiceNowChangeResponsePayload { get; set; }

        public Uri ChangeLink { get; set; }

        private Uri BuildLink(string baseUrl)
        {
            var uriBuilder = new UriBuilder(baseUrl);
            // Replaces any path already in baseUrl.
            uriBuilder.Path = "change_request.do";
            // QueryBuilder encodes the pair, so number CHG0030001 becomes
            // sysparm_query=number%3DCHG0030001.
            uriBuilder.Query = new QueryBuilder {{"sysparm_query", "number=" + ServiceNowChangeResponsePayload.Number.Value}}.ToString();
            return uriBuilder.Uri;
        }
    }
}
