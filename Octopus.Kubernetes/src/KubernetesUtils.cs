/*
 * Builds Kubernetes Secret names for feed credentials and certificates, lower-casing identifiers
 * and replacing characters outside a-z, 0-9, dot and hyphen.
 */
using System;
using System.Text.RegularExpressions;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Shared.Util;
using Octopus.TinyTypes;

namespace Octopus.Kubernetes
{
    static class KubernetesUtils
    {
        public static readonly Regex NotNameCharsRegex = new Regex(@"[^a-z0-9.-]");
        public const string NotNameCharReplacement = "-";

        public static string FeedCredentialSecretName(ProjectId projectId, TenantId tenantId, DeploymentEnvironmentId environmentId, string feedId)
        {
            var loweredFeedId = NotNameCharsRegex.Replace(feedId.ToLower(), NotNameCharReplacement);
            var loweredProjectId = NotNameCharsRegex.Replace(projectId.Value.ToLower(), NotNameCharReplacement);
            var loweredEnvironmentId = NotNameCharsRegex.Replace(environmentId.Value.ToLower(), NotNameCharReplacement);
            // A missing tenant is written as "untenanted", so untenanted uses of the same feed,
            // project and environment share one identifier.
            var loweredTenantId = tenantId != null ? NotNameCharsRegex.Replace(tenantId.Value.ToLower(), NotNameCharReplacement) : "untenanted";
            // The readable part keeps only the feed id; project, environment and tenant enter only
            // through the HashCalculator.Hash result, e.g. feed "Feeds_1" gives
            // "octopus-feedcred-feeds-1-" followed by that result.
            var hashedIdentifier = HashCalculator.Hash($"{loweredFeedId}-{loweredProjectId}-{loweredEnvironmentId}-{loweredTenantId}");
            return $"octopus-feedcred-{loweredFeedId}-{hashedIdentifier}";
        }

        public static string CertificateSecretName(ProjectId projectId, TenantId tenantId, DeploymentEnvironmentId environmentId, string loweredCertificateNameOrVariable)
        {
            // The argument is appended unchanged, e.g. "tls" gives "octopus-certificate-tls".
            return $"octopus-certificate-{loweredCertificateNameOrVariable}";
        }
    }
}
