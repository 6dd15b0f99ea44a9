/*
 * Publishes two versioned link names, each mapped to a URL template for creating an untenanted
 * deployment or a runbook run within a space; the {spaceId} placeholder is left unfilled in each
 * template.
 */
using System;
using System.Collections.Generic;
using Octopus.Server.Extensibility.HostServices.Web;

namespace Octopus.Server.Extensibility.Projects.CreateExecutions
{
    public class ExecutionsCreateApiLinksContributor : ISpaceScopedHomeLinksContributor
    {
        public const string CreateDeploymentApiLinkNameV1 = "ExecutionsCreateApiDeploymentCreateV1";
        public const string CreateRunbookRunApiLinkNameV1 = "ExecutionsCreateApiRunbookRunCreateV1";

        [Obsolete]
        public IDictionary<string, string> GetLinksToContribute()
        {
            // A new dictionary is built on every call, so a caller can change the returned map
            // without affecting later calls.
            return new Dictionary<string, string>
            {
                {CreateDeploymentApiLinkNameV1, "/api/{spaceId}/deployments/create/untenanted/v1"},
                {CreateRunbookRunApiLinkNameV1, "/api/{spaceId}/runbook-runs/create/v1"}
            };
        }
    }
}
