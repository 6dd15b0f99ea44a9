/*
 * Looks up one active ServiceNow standard change template by its exact name. Get builds a
 * sysparm_query filter, sends it through the injected HTTP client to the standard template
 * endpoint, and counts the non-meta entries in the result. Zero or several matches throw
 * ArgumentException; exactly one is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.ITSM.Core.Client;
using Octopus.Server.Extensibility.ServiceNowIntegration.Client.Model;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Client
{
    public class StandardChangeTemplateService : IStandardChangeTemplateService
    {
        readonly IHttpClient client;

        public StandardChangeTemplateService(IHttpClient client)
        {
            this.client = client;
        }
        
        public async Task<StandardChangeTemplate> Get(string templateName, CancellationToken ctx)
        {
            // Both conditions are joined with the "^" separator in one encoded query, so a
            // template must be active and must have exactly this name.
            var filter = new QueryStringBuilder("^", new SysParmQueryComponentRenderer())
                .WithQuery(field: "active", queryOperator: QueryOperator.Equals, true)
                .WithQuery(field: "name", queryOperator: QueryOperator.Equals, templateName);

            var result = await client.Get<ServiceNowResult<StandardChangeTemplate>>("sn_chg_rest/change/standard/template",
                new[]
                {
                    new KeyValuePair<string, string>("sysparm_query", filter.Build())
                },
                ctx);

            // Meta entries are left out of the count, so a response with one real template plus
            // meta entries still counts as a single match.
            switch (result.Result.Count(template => !template.IsMeta))
            {
                case 0:
                    throw new ArgumentException($"No active standard change template exists with the name \"{templateName}\"");
                case > 1:
                    throw new ArgumentException($"Multiple active standard change templates exist with the name \"{templateName}\"");
                default:
                    // A count cannot be negative, so this branch is reached only when the count is
                    // exactly one, and First returns the entry that was counted.
                    return result.Result.First(template => !template.IsMeta);
            }
        }
    }
}
