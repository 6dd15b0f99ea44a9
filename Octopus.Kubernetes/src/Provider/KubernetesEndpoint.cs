/*
 * Models a Kubernetes cluster deployment target. It holds the connection settings plus an
 * authentication object whose concrete type selects the credential style: standard account, AWS,
 * Azure, client certificate, pod service account or Google Cloud. ContributeVariables turns these
 * settings into variables: a common set first, then extra variables for each authentication type
 * that matches. GetRelatedDocuments lists the proxy, certificates, account and worker pool the
 * endpoint refers to by id. Cloning copies string settings and deep-clones the authentication and
 * container objects. Equality and hashing compare every stored field after the base endpoint's own
 * comparison.
 */
using System;
using System.Collections.Generic;
using Octopus.CoreUtilities.Extensions;
using Octopus.Data.Model;
using Octopus.Data.Model.Cloning;
using Octopus.Server.Extensibility.Sashimi.Aws;
using Octopus.Server.Extensibility.Sashimi.Aws.Accounts;
using Octopus.Server.Extensibility.Sashimi.Azure;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Runtime;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using Octopus.Variables;

namespace Octopus.Kubernetes.Provider
{
    [GenerateIDeepCloneable]
    [GenerateIEquatable]
    public class KubernetesEndpoint : Endpoint,
        IEndpointWithAccount,
        IEndpointWithProxy,
        IRunsOnAWorker,
        IEndpointWithExpandableCertificate,
        IEndpointWithHealthCheckImage,
        IEndpointWithClientCertificates,
        IEndpointWithServerCertificates,
        IDeepCloneable<KubernetesEndpoint>,
        IEquatable<KubernetesEndpoint>
    {
        public override DeploymentTargetType DeploymentTargetType => KubernetesConstants.KubernetesDeploymentTargetType;
        /// <summary>
        /// Prefers ClusterUrl when it is non-empty. Otherwise it falls back to the cluster name
        /// from AWS or Azure authentication. For any other authentication type, or a null one, the
        /// description is null.
        /// </summary>
        public override string Description =>
            !string.IsNullOrEmpty(ClusterUrl)
                ? ClusterUrl
                : ((Authentication as KubernetesAwsAuthentication)?.ClusterName ??
                   (Authentication as KubernetesAzureAuthentication)?.ClusterName);

        public override bool ScriptConsoleSupported => true;
        public string ClusterCertificate { get; init; }
        public string ClusterCertificatePath { get; init; }
        public string ClusterUrl { get; init; }
        public string Namespace { get; init; }
        public string SkipTlsVerification { get; init; }
        /// <summary>
        /// ProxyId and DefaultWorkerPoolId have public setters and can change after construction.
        /// The other connection settings are init-only.
        /// </summary>
        public string ProxyId { set; get; }
        public IKubernetesAuthentication Authentication { get; init; }
        public string DefaultWorkerPoolId { set; get; }
        /// <summary>
        /// Derived rather than stored: it is non-null only when Authentication is a
        /// KubernetesStandardAccountAuthentication, so it is not copied or compared separately in
        /// the clone and equality code below.
        /// </summary>
        public string AccountId => (Authentication as KubernetesStandardAccountAuthentication)?.AccountId;

        public string ContainerOptions { get; init; }
        public DeploymentActionContainer Container { get; init; }

        /// <summary>
        /// Returns at most one id: the client certificate of certificate authentication when it is
        /// non-empty. Any other authentication yields an empty sequence.
        /// </summary>
        public IEnumerable<string> ClientCertificateIds
        {
            get
            {
                if (Authentication is KubernetesCertificateAuthentication certificateAuthentication &&
                    !string.IsNullOrEmpty(certificateAuthentication.ClientCertificate))
                {
                    return new[] { certificateAuthentication.ClientCertificate };
                }
                else
                {
                    return Array.Empty<string>();
                }
            }
        }

        /// <summary>
        /// Wraps ClusterCertificate in a one-element sequence and filters it with
        /// WhereNotNullOrEmpty, so a null or empty certificate id gives no entries.
        /// </summary>
        public IEnumerable<string> ServerCertificateIds => new[] {ClusterCertificate}.WhereNotNullOrEmpty();

        /// <summary>
        /// The method is an iterator, so nothing runs until the result is enumerated, and any
        /// exception appears partway through enumeration. The six common variables are always
        /// yielded first, even when their values are null. The authentication blocks are
        /// independent if statements, not else-if branches, so each block whose type test matches
        /// contributes its variables. The cluster certificate variable comes last.
        /// </summary>
        public override IEnumerable<Variable> ContributeVariables()
        {
            yield return new Variable(SpecialVariables.Action.Kubernetes.ClusterUrl, ClusterUrl);
            yield return new Variable(SpecialVariables.Action.Kubernetes.ClusterCertificate, ClusterCertificate);
            yield return new Variable(SpecialVariables.Action.Kubernetes.Namespace, Namespace);
            yield return new Variable(SpecialVariables.Action.Kubernetes.SkipTlsVerification, SkipTlsVerification);
            yield return new Variable(SpecialVariables.Action.Kubernetes.ProxyId, ProxyId);
            // ContainerOptions is wrapped with IfNotPresent, unlike the other common variables,
            // which are plain variables.
            yield return new Variable(SpecialVariables.Action.Kubernetes.ContainerOptions, ContainerOptions).IfNotPresent();

            if (Authentication is KubernetesAwsAuthentication awsAuthentication)
            {
                // Instance-role authentication and an explicit account are mutually exclusive.
                // When UseInstanceRole is true and AccountId is non-blank, enumeration throws
                // here, after the common variables have already been yielded to the caller.
                if (awsAuthentication.UseInstanceRole && !string.IsNullOrWhiteSpace(AccountId))
                    throw new InvalidOperationException(
                        "The Kubernetes endpoint must have a blank account if UseInstanceRole is true");

                yield return new Variable(SpecialVariables.Action.Kubernetes.EksClusterName, awsAuthentication.ClusterName);
                yield return new Variable(Server.Extensibility.Sashimi.Aws.Accounts.SpecialVariables.Action.Aws.UseInstanceRole, awsAuthentication.UseInstanceRole.ToString());
                
                yield return new Variable(Server.Extensibility.Sashimi.Aws.Accounts.SpecialVariables.Action.Aws.AssumeRole, awsAuthentication.AssumeRole.ToString());
                yield return new Variable(Server.Extensibility.Sashimi.Aws.Accounts.SpecialVariables.Action.Aws.AssumedRoleArn, awsAuthentication.AssumedRoleArn);
                yield return new Variable(Server.Extensibility.Sashimi.Aws.Accounts.SpecialVariables.Action.Aws.AssumedRoleSession, awsAuthentication.AssumedRoleSession);
                // A null session duration becomes a null variable value rather than an empty
                // string, because ToString is reached only through the null-conditional operator.
                yield return new Variable(Server.Extensibility.Sashimi.Aws.Accounts.SpecialVariables.Action.Aws.AssumeRoleSessionDurationSeconds, awsAuthentication.AssumeRoleSessionDurationSeconds?.ToString());
                yield return new Variable(Server.Extensibility.Sashimi.Aws.Accounts.SpecialVariables.Action.Aws.AssumeRoleExternalId, awsAuthentication.AssumeRoleExternalId);
            }
            

            if (Authentication is KubernetesAzureAuthentication azureAuthentication)
            {
                yield return new Variable(SpecialVariables.Action.Kubernetes.AksClusterName, azureAuthentication.ClusterName);
                yield return new Variable(SpecialVariables.Action.Kubernetes.AksClusterResourceGroup, azureAuthentication.ClusterResourceGroup);
                yield return new Variable(SpecialVariables.Action.Kubernetes.AksAdminLogin, azureAuthentication.AdminLogin);
            }

            if (Authentication is KubernetesCertificateAuthentication authentication)
            {
                // The client certificate id is always emitted under the ClientCertificate
                // variable, even when it is empty. The null-conditional operators cannot trigger
                // here, because the pattern match already guarantees a non-null object.
                yield return new Variable(SpecialVariables.Action.Kubernetes.ClientCertificate,
                    authentication?.ClientCertificate);
                if (!string.IsNullOrEmpty(authentication?.ClientCertificate))
                {
                    // Adds a second variable whose name and value are both the certificate id,
                    // typed as Certificate. It is added only when the id is non-empty, so a
                    // variable is never created with an empty name.
                    yield return new Variable(authentication?.ClientCertificate,
                        authentication?.ClientCertificate, VariableType.Certificate);
                }
            }

            if (Authentication is KubernetesPodServiceAuthentication podservice)
            {
                yield return new Variable(SpecialVariables.Action.Kubernetes.PodServiceAccountTokenPath,
                    podservice.TokenPath);
                // ClusterCertificatePath is emitted only for pod service account authentication.
                // No other branch contributes it.
                yield return new Variable(SpecialVariables.Action.Kubernetes.ClusterCertificatePath, ClusterCertificatePath);
            }

            if (Authentication is KubernetesGoogleCloudAuthentication googleCloudAuthentication)
            {
                yield return new Variable(SpecialVariables.Action.Kubernetes.GkeClusterName, googleCloudAuthentication.ClusterName);
                // Boolean settings are passed as their ToString form, "True" or "False", since
                // variable values here are strings.
                yield return new Variable(SpecialVariables.Action.Kubernetes.GkeUseClusterInternalIp, googleCloudAuthentication.UseClusterInternalIp.ToString());
                yield return new Variable("Octopus.Action.GoogleCloud.UseVmServiceAccount", googleCloudAuthentication.UseVmServiceAccount.ToString());
                yield return new Variable("Octopus.Action.GoogleCloud.ImpersonateServiceAccount", googleCloudAuthentication.ImpersonateServiceAccount.ToString());
                yield return new Variable("Octopus.Action.GoogleCloud.ServiceAccountEmails", googleCloudAuthentication.ServiceAccountEmails);
                yield return new Variable("Octopus.Action.GoogleCloud.Project", googleCloudAuthentication.Project);
                yield return new Variable("Octopus.Action.GoogleCloud.Region", googleCloudAuthentication.Region);
                yield return new Variable("Octopus.Action.GoogleCloud.Zone", googleCloudAuthentication.Zone);
            }
            
            // Same pattern as the client certificate: the cluster certificate id becomes a
            // Certificate-typed variable named by its own id, and is added only when non-empty.
            if(!string.IsNullOrEmpty(ClusterCertificate))
                yield return new Variable(ClusterCertificate, ClusterCertificate, VariableType.Certificate);
        }

        /// <summary>
        /// Yields each referenced document id with its document type, skipping null or empty ids.
        /// For example, an endpoint with a proxy and an account but no certificates or worker pool
        /// yields exactly two entries: (ProxyId, Proxy) and (AccountId, Account).
        /// </summary>
        public override IEnumerable<(string, DocumentType)> GetRelatedDocuments()
        {
            if (!string.IsNullOrEmpty(ProxyId))
                yield return (ProxyId, DocumentType.Proxy);

            if (!string.IsNullOrEmpty(ClusterCertificate))
                yield return (ClusterCertificate, DocumentType.Certificate);

            if (Authentication is KubernetesCertificateAuthentication authentication)
            {
                if (!string.IsNullOrEmpty(authentication?.ClientCertificate))
                    yield return (authentication.ClientCertificate, DocumentType.Certificate);
            }

            if (!string.IsNullOrEmpty(AccountId))
                yield return (AccountId, DocumentType.Account);
            
            if (!string.IsNullOrEmpty(DefaultWorkerPoolId))
                yield return (DefaultWorkerPoolId, DocumentType.WorkerPool);
        }

        #region boring

        public KubernetesEndpoint()
        {
        }

        /// <summary>
        /// Copy constructor used by DeepClone. Strings are immutable, so copying the references is
        /// enough. Authentication and Container are deep-cloned so the copy never shares mutable
        /// state with the source, and nulls stay null. AccountId needs no copy because it is read
        /// from the cloned Authentication.
        /// </summary>
        protected KubernetesEndpoint(KubernetesEndpoint source)
            : base(source)
        {
            ClusterCertificate = source.ClusterCertificate;
            ClusterCertificatePath = source.ClusterCertificatePath;
            ClusterUrl = source.ClusterUrl;
            Namespace = source.Namespace;
            SkipTlsVerification = source.SkipTlsVerification;
            ProxyId = source.ProxyId;
            Authentication = source.Authentication?.DeepClone();
            DefaultWorkerPoolId = source.DefaultWorkerPoolId;
            ContainerOptions = source.ContainerOptions;
            Container = source.Container?.DeepClone();
        }

        public override KubernetesEndpoint DeepClone()
        {
            return new KubernetesEndpoint(this);
        }

        /// <summary>
        /// The base endpoint comparison runs first and short-circuits. The remaining stored fields
        /// are then compared with string equality, or with object Equals for Authentication and
        /// Container. AccountId is covered through Authentication.
        /// </summary>
        public virtual bool Equals(KubernetesEndpoint other)
        {
            if (!base.Equals((Endpoint)other))
                return false;

            return ClusterCertificate == other.ClusterCertificate &&
                   ClusterCertificatePath == other.ClusterCertificatePath &&
                   ClusterUrl == other.ClusterUrl &&
                   Namespace == other.Namespace &&
                   SkipTlsVerification == other.SkipTlsVerification &&
                   ProxyId == other.ProxyId &&
                   Equals(Authentication, other.Authentication) &&
                   DefaultWorkerPoolId == other.DefaultWorkerPoolId &&
                   ContainerOptions == other.ContainerOptions &&
                   Equals(Container, other.Container);
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a KubernetesEndpoint reaches the typed overload as null.
            return Equals(obj as KubernetesEndpoint);
        }

        /// <summary>
        /// Combines the base hash with each stored field, skipping nulls. Each field's contribution
        /// therefore depends on that field's own value, matching the field-by-field Equals above.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(base.GetHashCode());
            if (ClusterCertificate != null)
                hashCode.Add(ClusterCertificate);
            if (ClusterCertificatePath != null)
                hashCode.Add(ClusterCertificatePath);
            if (ClusterUrl != null)
                hashCode.Add(ClusterUrl);
            if (Namespace != null)
                hashCode.Add(Namespace);
            if (SkipTlsVerification != null)
                hashCode.Add(SkipTlsVerification);
            if (ProxyId != null)
                hashCode.Add(ProxyId);
            if (Authentication != null)
                hashCode.Add(Authentication);
            if (DefaultWorkerPoolId != null)
                hashCode.Add(DefaultWorkerPoolId);
            if (ContainerOptions != null)
                hashCode.Add(ContainerOptions);
            if ((object)Container != null)
                hashCode.Add(Container);
            return hashCode.ToHashCode();
        }

        #endregion
    }
}
