/*
 * Turns the properties of a create-kubernetestarget service message into a KubernetesEndpoint.
 * BuildEndpoint reads the keys named in ServiceMessagePropertyNames and uses the caller's resolver
 * delegates to turn ids or names into ids. It picks exactly one authentication: a client
 * certificate, an account whose resolved type selects the AWS, Azure, Google Cloud or standard
 * shape, or worker AWS credentials. Conflicting or unresolvable inputs throw before the endpoint
 * is built. ScriptFunctionRegistrations declares the script function that emits this message with
 * the same keys.
 */
using System;
using System.Collections.Generic;
using Octopus.Kubernetes.Provider;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Accounts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ServiceMessages;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octostache;
using AwsAccountTypes = Octopus.Server.Extensibility.Sashimi.Aws.Accounts.AccountTypes;
using AzureAccountTypes = Octopus.Server.Extensibility.Sashimi.Azure.Accounts.AccountTypes;
using GoogleCloudAccountTypes = Octopus.Server.Extensibility.Sashimi.GoogleCloud.Accounts.AccountTypes;

namespace Octopus.Kubernetes
{
    public class KubernetesCreateTargetMessageHandler : ICreateTargetServiceMessageHandler
    {
        public string AuditEntryDescription => "Kubernetes Target";

        /// <summary>
        /// Ties the handler to the same message name that the script function registration below
        /// emits.
        /// </summary>
        public string ServiceMessageName => ServiceMessagePropertyNames.CreateTargetName;

        /// <summary>
        /// Each resolver maps a user-supplied id or name to an id, and a blank result counts as not
        /// found. The steps run in a fixed order because later checks depend on earlier ones.
        /// Certificate or account authentication is settled before worker credentials are checked
        /// against it, and an Azure account clears the URL and server certificate gathered first.
        /// </summary>
        public Endpoint BuildEndpoint(
            IDictionary<string, string> messageProperties,
            VariableDictionary variables,
            Func<string, string> accountIdResolver,
            Func<string, string> certificateIdResolver,
            Func<string, string> workerPoolIdResolver,
            Func<string, AccountType> accountTypeResolver,
            Func<string, string> feedIdResolver,
            ITaskLog taskLog)
        {
            // These stay null unless their inputs resolve, and the null values flow straight into
            // the endpoint.
            string? defaultWorkerPool = null;
            string? clusterCertificate = null;
            IKubernetesAuthentication? authentication = null;
            var clusterUrl = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ClusterUrlAttribute);

            var defaultWorkerPoolIdOrName = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.DefaultWorkerPoolAttribute);
            // A worker pool that fails to resolve is dropped silently rather than failing the
            // message. For example, a resolver returning an empty string leaves
            // DefaultWorkerPoolId null.
            if (!string.IsNullOrWhiteSpace(defaultWorkerPoolIdOrName))
            {
                var workerPoolId = workerPoolIdResolver(defaultWorkerPoolIdOrName);
                defaultWorkerPool = string.IsNullOrWhiteSpace(workerPoolId) ? null : workerPoolId;
            }

            var octopusServerCertificateIdOrName = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ServerCertificateIdOrNameAttribute);
            if (!string.IsNullOrWhiteSpace(octopusServerCertificateIdOrName))
            {
                var certificateId = certificateIdResolver(octopusServerCertificateIdOrName);

                // As with the worker pool, an unresolved server certificate leaves
                // ClusterCertificate null without an error.
                if (!string.IsNullOrWhiteSpace(certificateId))
                    clusterCertificate = certificateId;
            }

            var clientCertificateIdOrName = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ClientCertificateIdOrNameAttribute);
            var accountIdOrName = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.AccountIdOrNameAttribute);

            // Certificate and account are mutually exclusive. Whitespace-only values count as
            // absent, so giving one real value and one value of spaces passes this check.
            if (!string.IsNullOrWhiteSpace(clientCertificateIdOrName) && !string.IsNullOrWhiteSpace(accountIdOrName))
                throw new Exception($"Unable to resolve authentication method: both {ServiceMessagePropertyNames.ClientCertificateIdOrNameAttribute} and {ServiceMessagePropertyNames.AccountIdOrNameAttribute} have been provided. Please choose one.");

            if (!string.IsNullOrWhiteSpace(clientCertificateIdOrName))
            {
                var certificateId = certificateIdResolver(clientCertificateIdOrName);

                // Unlike the account branch, an unresolved client certificate does not throw here.
                // Authentication stays null, so the generic must-be-provided error below is raised
                // unless worker credentials are switched on, in which case worker AWS
                // authentication is built instead.
                if (!string.IsNullOrWhiteSpace(certificateId))
                    authentication = new KubernetesCertificateAuthentication { ClientCertificate = certificateId };
            }
            else if (!string.IsNullOrWhiteSpace(accountIdOrName))
            {
                var accountId = accountIdResolver(accountIdOrName);

                // An account that cannot be resolved stops the message at once, and the error
                // carries the id or name as given.
                if (string.IsNullOrWhiteSpace(accountId))
                    throw new Exception($"Unable to resolve account with id or name '{accountIdOrName}'.");

                // The resolved id, not the given name, goes to the type resolver, so the branch
                // chosen depends on the stored account.
                var accountType = accountTypeResolver(accountId);

                // Both AWS account types share one shape. Passing the account id makes
                // CreateAwsAuthentication set UseInstanceRole to false.
                if (accountType == AwsAccountTypes.AmazonWebServicesAccountType || accountType == AwsAccountTypes.AmazonWebServicesOidcAccountType)
                {
                    authentication = CreateAwsAuthentication(messageProperties, accountId);
                }
                else if (accountType == AzureAccountTypes.AzureServicePrincipalAccountType ||
                         accountType == AzureAccountTypes.AzureOidcAccountType)
                {
                    var clusterName = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ClusterNameAttribute);
                    var resourceGroup = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ClusterResourceGroupAttribute);
                    var defaultLogin = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ClusterAdminLogin);

                    authentication = new KubernetesAzureAuthentication {AccountId = accountId, ClusterName = clusterName, ClusterResourceGroup = resourceGroup, AdminLogin = defaultLogin};

                    // Azure targets are addressed by cluster name and resource group. Any URL or
                    // server certificate given in the message is therefore discarded here, even
                    // though they were resolved above.
                    clusterUrl = null;
                    clusterCertificate = null;
                }
                else if (accountType == GoogleCloudAccountTypes.GoogleCloudAccountType)
                {
                    var authProject = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ClusterProject);
                    var region = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ClusterRegion);
                    var zone = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ClusterZone);
                    var clusterName = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ClusterNameAttribute);

                    var impersonateServiceAccountRaw = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ClusterImpersonateServiceAccount);
                    // Only the text True, in any letter case, turns this on: true gives true,
                    // while yes, 1 or a missing key give false. UseVmServiceAccount below follows
                    // the same rule.
                    var impersonate = impersonateServiceAccountRaw?.Equals("True", StringComparison.OrdinalIgnoreCase) ?? false;
                    var clusterServiceAccountEmails = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ClusterServiceAccountEmails);

                    authentication = new KubernetesGoogleCloudAuthentication
                                     {
                                         AccountId = accountId,
                                         Project = authProject,
                                         Region = region,
                                         Zone = zone,
                                         ClusterName = clusterName,
                                         ImpersonateServiceAccount = impersonate,
                                         ServiceAccountEmails = clusterServiceAccountEmails,
                                         UseVmServiceAccount = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ClusterUseVmServiceAccount)?.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase) ?? false
                                     };
                }
                else
                {
                    // Any other account type, including ones this handler does not name, falls
                    // back to the plain account shape that holds only the id.
                    authentication = new KubernetesStandardAccountAuthentication { AccountId = accountId };
                }
            }

            // The flag counts only when the key exists and parses as boolean true. So
            // awsUseWorkerCredentials=false, or a misspelt value such as ture, is ignored rather
            // than rejected.
            if (messageProperties.TryGetValue(ServiceMessagePropertyNames.AwsUseWorkerCredentials, out var useWorkerCredentailsRaw) &&
                bool.TryParse(useWorkerCredentailsRaw, out var useWorkerCredentials) && useWorkerCredentials)
            {
                // Worker credentials exclude every earlier choice, so a client certificate or
                // account that produced authentication raises this error.
                if (authentication is not null)
                    throw new Exception($"Unable to resolve authentication method: both {ServiceMessagePropertyNames.AccountIdOrNameAttribute} and {ServiceMessagePropertyNames.AwsUseWorkerCredentials} have been provided. Please choose one.");

                // With no account id, CreateAwsAuthentication marks the result to use the instance
                // role.
                authentication = CreateAwsAuthentication(messageProperties);
            }

            // Reached when nothing was given, or when a client certificate failed to resolve and
            // no worker credentials were requested.
            if (authentication == null)
                throw new Exception($"Unable to resolve authentication method: {ServiceMessagePropertyNames.ClientCertificateIdOrNameAttribute} or {ServiceMessagePropertyNames.AccountIdOrNameAttribute} or {ServiceMessagePropertyNames.AwsUseWorkerCredentials} must be provided.");

            var healthCheckContainerFeedIdOrName = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.HealthCheckImageFeed);
            var healthCheckContainerImageName = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.HealthCheckImage);

            // The XOR of the two blank checks is true when exactly one is supplied. Feed set and
            // image blank gives false ^ true, which throws; both set or both blank pass.
            if (string.IsNullOrWhiteSpace(healthCheckContainerFeedIdOrName) ^ string.IsNullOrWhiteSpace(healthCheckContainerImageName))
            {
                throw new Exception(
                    $"Both {ServiceMessagePropertyNames.HealthCheckImageFeed} and {ServiceMessagePropertyNames.HealthCheckImage} must be specified.");
            }

            // With no health check container, Container ends up null despite its non-nullable
            // type; the ! only suppresses the nullable warning.
            DeploymentActionContainer container = null!;
            if (!string.IsNullOrWhiteSpace(healthCheckContainerFeedIdOrName) && !string.IsNullOrWhiteSpace(healthCheckContainerImageName))
            {
                // Only the feed goes through a resolver; the image name is used as given.
                var healthCheckContainerFeedId = feedIdResolver(healthCheckContainerFeedIdOrName);

                if (string.IsNullOrWhiteSpace(healthCheckContainerFeedId))
                    throw new Exception($"Unable to resolve feed with id or name '{healthCheckContainerFeedIdOrName}'.");

                container = new DeploymentActionContainer
                {
                    Image = healthCheckContainerImageName!, FeedIdOrName = healthCheckContainerFeedId.ToFeedIdOrName()
                };
            }

            // SkipTlsVerification is stored as the text True or False from
            // ValidateSkipTlsVerification. The namespace is copied without checks.
            return new KubernetesEndpoint
                   {
                       Authentication = authentication,
                       Namespace = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.NamespaceAttribute),
                       SkipTlsVerification = ValidateSkipTlsVerification(messageProperties),
                       ClusterCertificate = clusterCertificate,
                       ClusterUrl = clusterUrl,
                       DefaultWorkerPoolId = defaultWorkerPool,
                       Container = container
                   };
        }

        /// <summary>
        /// Normalises the skip-TLS flag to the text True or False. A missing key or an unparsable
        /// value yields False, so bad input never turns skipping on. bool.TryParse ignores case, so
        /// TRUE gives True and yes gives False.
        /// </summary>
        static string ValidateSkipTlsVerification(IDictionary<string, string> messageProperties)
        {
            if (!messageProperties.TryGetValue(ServiceMessagePropertyNames.SkipTlsVerificationAttribute, out var skipTlsVerification))
                return false.ToString();

            if (!bool.TryParse(skipTlsVerification, out var unused))
                return false.ToString();

            return unused.ToString();
        }

        /// <summary>
        /// Shared by the AWS account branch and the worker-credentials branch. A blank or missing
        /// awsAccountId means the instance role is used. AssumeRole is on whenever the role ARN is
        /// non-blank, and the session, duration and external id are copied whether or not it is on.
        /// </summary>
        static KubernetesAwsAuthentication CreateAwsAuthentication(IDictionary<string, string> messageProperties, string? awsAccountId = null)
        {
            var clusterName = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.ClusterNameAttribute);

            var assumedRoleArn = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.AwsAssumeRoleArn);
            var assumedRoleSession = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.AwsAssumeRoleSession);
            // A duration that is missing or not an integer becomes null rather than failing: 3600
            // gives 3600, while 1h or 3600.5 gives null.
            int? assumedRoleSessionDurationSeconds = int.TryParse(messageProperties.GetValueOrNull(ServiceMessagePropertyNames.AwsAssumeRoleSessionDurationSeconds), out var tempDuration)
                ? tempDuration
                : null;
            var assumedRoleExternalId = messageProperties.GetValueOrNull(ServiceMessagePropertyNames.AwsAssumeRoleExternalId);

            return new KubernetesAwsAuthentication
                   {
                       ClusterName = clusterName,
                       UseInstanceRole = string.IsNullOrWhiteSpace(awsAccountId),
                       AccountId = awsAccountId,
                       AssumeRole = !string.IsNullOrWhiteSpace(assumedRoleArn),
                       AssumedRoleArn = assumedRoleArn,
                       AssumedRoleSession = assumedRoleSession,
                       AssumeRoleSessionDurationSeconds = assumedRoleSessionDurationSeconds,
                       AssumeRoleExternalId = assumedRoleExternalId
                   };
        }

        /// <summary>
        /// Declares the OctopusKubernetesTarget script function, whose call emits the
        /// create-kubernetestarget message. Its parameter keys are the same
        /// ServiceMessagePropertyNames constants that BuildEndpoint reads, so renaming a constant
        /// changes both the script parameter and the key looked up.
        /// </summary>
        public IEnumerable<ScriptFunctionRegistration> ScriptFunctionRegistrations { get; } = new List<ScriptFunctionRegistration>
        {
            new ScriptFunctionRegistration(
                name: "OctopusKubernetesTarget",
                description: "Create a Kubernetes Target",
                serviceMessageName: ServiceMessagePropertyNames.CreateTargetName,
                parameters: new Dictionary<string, FunctionParameter>
                            {
                                { ServiceMessagePropertyNames.NameAttribute, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.ClusterUrlAttribute, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.ClusterNameAttribute, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.ClusterResourceGroupAttribute, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.ClusterAdminLogin, new FunctionParameter(ParameterType.Bool) },
                                { ServiceMessagePropertyNames.NamespaceAttribute, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.SkipTlsVerificationAttribute, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.AccountIdOrNameAttribute, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.ClientCertificateIdOrNameAttribute, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.ServerCertificateIdOrNameAttribute, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.RolesAttribute, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.DefaultWorkerPoolAttribute, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.HealthCheckImageFeed, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.HealthCheckImage, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.UpdateIfExistingAttribute, new FunctionParameter(ParameterType.Bool) },
                                { ServiceMessagePropertyNames.ClusterProject, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.ClusterRegion, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.ClusterZone, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.ClusterImpersonateServiceAccount, new FunctionParameter(ParameterType.Bool) },
                                { ServiceMessagePropertyNames.ClusterServiceAccountEmails, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.ClusterUseVmServiceAccount, new FunctionParameter(ParameterType.Bool) },
                                { ServiceMessagePropertyNames.AwsUseWorkerCredentials, new FunctionParameter(ParameterType.Bool) },
                                { ServiceMessagePropertyNames.AwsAssumeRoleArn, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.AwsAssumeRoleSession, new FunctionParameter(ParameterType.String) },
                                { ServiceMessagePropertyNames.AwsAssumeRoleSessionDurationSeconds, new FunctionParameter(ParameterType.Int) },
                                { ServiceMessagePropertyNames.AwsAssumeRoleExternalId, new FunctionParameter(ParameterType.String) },
                            })
        };

        /// <summary>
        /// These are the names of the message and its properties as sent. Changing a value changes
        /// what scripts must send, because BuildEndpoint looks up keys by these strings.
        /// </summary>
        internal static class ServiceMessagePropertyNames
        {
            /// <summary>
            /// Message name shared by ServiceMessageName and the script function registration.
            /// </summary>
            public const string CreateTargetName = "create-kubernetestarget";

            public const string NameAttribute = "name";
            public const string AccountIdOrNameAttribute = "octopusAccountIdOrName";

            public const string NamespaceAttribute = "namespace";

            public const string ClusterUrlAttribute = "clusterUrl";
            public const string DefaultWorkerPoolAttribute = "octopusDefaultWorkerPoolIdOrName";
            public const string SkipTlsVerificationAttribute = "skipTlsVerification";
            public const string ClusterNameAttribute = "clusterName";
            public const string ClusterResourceGroupAttribute = "clusterResourceGroup";
            public const string ClusterAdminLogin = "clusterAdminLogin";

            public const string ClientCertificateIdOrNameAttribute = "octopusClientCertificateIdOrName";
            public const string ServerCertificateIdOrNameAttribute = "octopusServerCertificateIdOrName";

            public const string RolesAttribute = "octopusRoles";

            public const string UpdateIfExistingAttribute = "updateIfExisting";

            public const string HealthCheckImageFeed = "healthCheckContainerImageFeedIdOrName";
            public const string HealthCheckImage = "healthCheckContainerImage";
            public const string ClusterProject = "clusterProject";
            public const string ClusterRegion = "clusterRegion";
            public const string ClusterZone = "clusterZone";
            public const string ClusterImpersonateServiceAccount = "clusterImpersonateServiceAccount";
            public const string ClusterServiceAccountEmails = "clusterServiceAccountEmails";
            public const string ClusterUseVmServiceAccount = "clusterUseVmServiceAccount";
            public const string AwsUseWorkerCredentials = "awsUseWorkerCredentials";
            public const string AwsAssumeRoleArn = "awsAssumeRoleArn";
            public const string AwsAssumeRoleSession = "awsAssumeRoleSession";
            public const string AwsAssumeRoleSessionDurationSeconds = "awsAssumeRoleSessionDurationSeconds";
            public const string AwsAssumeRoleExternalId = "awsAssumeRoleExternalId";
        }
    }
}
