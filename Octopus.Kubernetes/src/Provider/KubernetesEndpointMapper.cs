/*
 * Converts Kubernetes deployment targets between the stored endpoint model and the API resource,
 * in both directions. MapToResource copies model fields onto a new KubernetesEndpointResource,
 * then ChangeAuthentication picks the resource form of the authentication by its runtime type.
 * CreateModel builds a fresh KubernetesEndpoint from a resource, and CreateAuthentication does the
 * reverse type switch. Both directions trim many string fields, so text round-trips without
 * surrounding whitespace. The mapper keeps no state between calls, and each result is returned as
 * an already completed ValueTask.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

namespace Octopus.Kubernetes.Provider
{
    /// <summary>
    /// The two directions must stay in step: a field or authentication kind handled in only one of
    /// them is lost when a target is mapped to a resource and back.
    /// </summary>
    public class KubernetesEndpointMapper : IMapEndpoint
    {
        public ValueTask<EndpointResource> MapToResource(Endpoint model, CancellationToken cancellationToken)
        {
            // A direct cast, so a model of any other endpoint type throws InvalidCastException
            // here instead of producing a partial resource.
            var endpoint = (KubernetesEndpoint)model;
            // Container is always created, even when the model has none; in that case Image and
            // FeedId are both null rather than the whole object being null. The model's
            // FeedIdOrName is exposed under the resource name FeedId, and CreateModel maps it back
            // the same way.
            var resource = new KubernetesEndpointResource
            {
                ClusterCertificate = endpoint.ClusterCertificate,
                ClusterCertificatePath = endpoint.ClusterCertificatePath,
                ClusterUrl = endpoint.ClusterUrl,
                Namespace = endpoint.Namespace,
                SkipTlsVerification = endpoint.SkipTlsVerification,
                ProxyId = endpoint.ProxyId,
                DefaultWorkerPoolId = endpoint.DefaultWorkerPoolId,
                ContainerOptions = endpoint.ContainerOptions,
                Container = new DeploymentActionContainerResource
                {
                    Image = endpoint.Container?.Image?.Trim(),
                    FeedId = endpoint.Container?.FeedIdOrName
                }
            };

            // Runs after the initializer because the authentication resource depends on the
            // runtime type of endpoint.Authentication, which an object initializer cannot branch
            // on.
            ChangeAuthentication(resource, endpoint);

            return ValueTask.FromResult((EndpointResource)resource);
        }

        /// <summary>
        /// existing is only checked for its type and none of its values are read, so the returned
        /// model is built entirely from the resource; any field the resource leaves null stays null
        /// on the new model.
        /// </summary>
        public ValueTask<Endpoint> CreateModel(EndpointResource resource, Endpoint existing, CancellationToken cancellationToken)
        {
            var source = MapEndpointHelper.CastEndpointResource<KubernetesEndpointResource>(resource);
            // A null existing skips the type check; a non-null one of the wrong endpoint type
            // stops the mapping before a model is built.
            if (existing != null) MapEndpointHelper.AssertEndpointIsCorrectType<KubernetesEndpoint>(existing);

            // Strings are trimmed with null kept as null, except SkipTlsVerification, which is
            // normalised to a string: null or "" become "", and " True " becomes "True". ProxyId,
            // DefaultWorkerPoolId and ContainerOptions are copied as they are.
            return ValueTask.FromResult<Endpoint>(new KubernetesEndpoint
            {
                ClusterCertificate = source.ClusterCertificate?.Trim(),
                ClusterCertificatePath = source.ClusterCertificatePath?.Trim(),
                ClusterUrl = source.ClusterUrl?.Trim(),
                Namespace = source.Namespace?.Trim(),
                SkipTlsVerification = !string.IsNullOrEmpty(source.SkipTlsVerification) ? source.SkipTlsVerification.Trim() : string.Empty,
                ProxyId = source.ProxyId,
                DefaultWorkerPoolId = source.DefaultWorkerPoolId,
                ContainerOptions = source.ContainerOptions,
                Container = new DeploymentActionContainer
                {
                    Image = source.Container?.Image?.Trim(),
                    FeedIdOrName = source.Container?.FeedId
                },
                Authentication = CreateAuthentication(source)
            });
        }

        /// <summary>
        /// Sets resource.Authentication from the model's authentication. An authentication whose
        /// type matches no case, including null, leaves resource.Authentication untouched instead
        /// of throwing as CreateAuthentication does.
        /// </summary>
        public void ChangeAuthentication(KubernetesEndpointResource resource, KubernetesEndpoint endpoint)
        {
            switch (endpoint.Authentication)
            {
                // Cases are type patterns checked top to bottom, so the first matching case wins;
                // order only matters if one authentication class derives from another.
                case KubernetesAwsAuthentication awsAuthentication:
                    resource.Authentication = new KubernetesAwsAuthenticationResource
                    {
                        AccountId = awsAuthentication.AccountId,
                        ClusterName = awsAuthentication.ClusterName?.Trim(),
                        AssumeRole = awsAuthentication.AssumeRole,
                        AssumeRoleExternalId = awsAuthentication.AssumeRoleExternalId?.Trim(),
                        AssumeRoleSessionDurationSeconds = awsAuthentication.AssumeRoleSessionDurationSeconds,
                        AssumedRoleArn = awsAuthentication.AssumedRoleArn?.Trim(),
                        AssumedRoleSession = awsAuthentication.AssumedRoleSession?.Trim(),
                        UseInstanceRole = awsAuthentication.UseInstanceRole
                    };
                    break;

                case KubernetesAzureAuthentication azureAuthentication:
                    resource.Authentication = new KubernetesAzureAuthenticationResource
                    {
                        AccountId = azureAuthentication.AccountId,
                        ClusterName = azureAuthentication.ClusterName?.Trim(),
                        ClusterResourceGroup = azureAuthentication.ClusterResourceGroup?.Trim(),
                        AdminLogin = azureAuthentication.AdminLogin?.Trim()
                    };
                    break;

                // Only ClusterName is trimmed here; Project, Region, Zone and ServiceAccountEmails
                // pass through unchanged, the same as in CreateAuthentication.
                case KubernetesGoogleCloudAuthentication googleCloudAuthentication:
                    resource.Authentication = new KubernetesGoogleCloudAuthenticationResource
                    {
                        AccountId = googleCloudAuthentication.AccountId,
                        UseVmServiceAccount = googleCloudAuthentication.UseVmServiceAccount,
                        ImpersonateServiceAccount = googleCloudAuthentication.ImpersonateServiceAccount,
                        ServiceAccountEmails = googleCloudAuthentication.ServiceAccountEmails,
                        ClusterName = googleCloudAuthentication.ClusterName?.Trim(),
                        Project = googleCloudAuthentication.Project,
                        Region = googleCloudAuthentication.Region,
                        Zone = googleCloudAuthentication.Zone,
                        UseClusterInternalIp = googleCloudAuthentication.UseClusterInternalIp,
                    };
                    break;

                // The certificate text is trimmed, so leading or trailing whitespace around it
                // does not survive either direction.
                case KubernetesCertificateAuthentication certificateAuthentication:
                    resource.Authentication = new KubernetesCertificateAuthenticationResource
                    {
                        ClientCertificate = certificateAuthentication.ClientCertificate?.Trim()
                    };
                    break;

                case KubernetesStandardAccountAuthentication standardAccountAuthentication:
                    resource.Authentication = new KubernetesStandardAccountAuthenticationResource
                    {
                        AccountId = standardAccountAuthentication.AccountId
                    };
                    break;
                // TokenPath is copied without trimming in both directions, unlike most other
                // string fields.
                case KubernetesPodServiceAuthentication podServiceAuthentication:
                    resource.Authentication = new KubernetesPodServiceAuthenticationResource
                    {
                        TokenPath = podServiceAuthentication.TokenPath
                    };
                    break;
            }
        }
        
        /// <summary>
        /// Mirror of ChangeAuthentication: each resource type maps to its model type with the same
        /// fields and the same trimming, so an authentication mapped to a resource and back keeps
        /// its settings apart from surrounding whitespace.
        /// </summary>
        static IKubernetesAuthentication CreateAuthentication(KubernetesEndpointResource source)
        {
            switch (source.Authentication)
            {
                case KubernetesAwsAuthenticationResource awsAuthentication:
                    return new KubernetesAwsAuthentication
                    {
                        AccountId = awsAuthentication.AccountId,
                        ClusterName = awsAuthentication.ClusterName?.Trim(),
                        AssumeRole = awsAuthentication.AssumeRole,
                        AssumeRoleExternalId = awsAuthentication.AssumeRoleExternalId?.Trim(),
                        AssumeRoleSessionDurationSeconds = awsAuthentication.AssumeRoleSessionDurationSeconds,
                        AssumedRoleArn = awsAuthentication.AssumedRoleArn?.Trim(),
                        AssumedRoleSession = awsAuthentication.AssumedRoleSession?.Trim(),
                        UseInstanceRole  = awsAuthentication.UseInstanceRole
                    };

                case KubernetesAzureAuthenticationResource azureAuthentication:
                    return new KubernetesAzureAuthentication
                    {
                        AccountId = azureAuthentication.AccountId,
                        ClusterName = azureAuthentication.ClusterName?.Trim(),
                        ClusterResourceGroup = azureAuthentication.ClusterResourceGroup?.Trim(),
                        AdminLogin = azureAuthentication.AdminLogin?.Trim()
                    };

                case KubernetesGoogleCloudAuthenticationResource googleCloudAuthentication:
                    return new KubernetesGoogleCloudAuthentication
                    {
                        AccountId = googleCloudAuthentication.AccountId,
                        UseVmServiceAccount = googleCloudAuthentication.UseVmServiceAccount,
                        ImpersonateServiceAccount = googleCloudAuthentication.ImpersonateServiceAccount,
                        ServiceAccountEmails = googleCloudAuthentication.ServiceAccountEmails,
                        ClusterName = googleCloudAuthentication.ClusterName?.Trim(),
                        Project = googleCloudAuthentication.Project,
                        Region = googleCloudAuthentication.Region,
                        Zone = googleCloudAuthentication.Zone,
                        UseClusterInternalIp = googleCloudAuthentication.UseClusterInternalIp,
                    };

                case KubernetesCertificateAuthenticationResource certificateAuthentication:
                    return new KubernetesCertificateAuthentication
                    {
                        ClientCertificate = certificateAuthentication.ClientCertificate?.Trim()
                    };

                case KubernetesStandardAccountAuthenticationResource standardAccountAuthentication:
                    return new KubernetesStandardAccountAuthentication
                    {
                        AccountId = standardAccountAuthentication.AccountId
                    };
                case KubernetesPodServiceAuthenticationResource podServiceAuthentication:
                    return new KubernetesPodServiceAuthentication
                    {
                        TokenPath = podServiceAuthentication.TokenPath
                    };

                // Reached both for a resource authentication type with no case above and for a
                // null Authentication, since type patterns never match null. The ArgumentException
                // then aborts CreateModel, so a resource without a supported authentication cannot
                // be turned into a model.
                default:
                    throw new ArgumentException("Authentication type is unsupported.");
            }
        }
    }
}
