/*
 * Desired resource created by a deployment: it records the DeploymentId and works out where its
 * manifest is kept in the encrypted attachment store. The path is the desired-resources directory
 * plus the application instance id and resource id. Unlike ChildKubernetesMonitoredResource, it
 * has no resource source segment, and the key holds no ManifestId because it comes from
 * ManifestAttachmentKey.ForAttachmentStoreOnly. AttachmentReferences and both
 * GetManifestAttachmentKey overloads share ManifestFilePath, so they name the same file.
 */
using System.Collections.Generic;
using System.IO;
using NodaTime;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Model;
using Octopus.Core.Model.Attachments;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;

namespace Octopus.Observability.Models
{
    public class KubernetesDesiredResource : DesiredResource, IHaveEncryptedAttachments, IHaveKubernetesManifest
    {
        /// <summary>
        /// Leaves GroupVersionKind null through the base overload; being private, it can be called
        /// only from inside this class.
        /// </summary>
        private KubernetesDesiredResource(DesiredResourceId id, KubernetesResourceName name,
            KubernetesNamespace kubernetesNamespace, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, DeploymentId deploymentId, Instant lastUpdated) : 
            base(id, name, kubernetesNamespace, applicationInstanceId, resourceSourceId, lastUpdated)
        {
            DeploymentId = deploymentId;
        }

        public KubernetesDesiredResource(DesiredResourceId id, KubernetesResourceName name, KubernetesNamespace kubernetesNamespace, GroupVersionKind groupVersionKind, ApplicationInstanceId applicationInstanceId, ResourceSourceId resourceSourceId, DeploymentId deploymentId, Instant lastUpdated) : base(id, name, kubernetesNamespace, groupVersionKind, applicationInstanceId, resourceSourceId, lastUpdated)
        {
            DeploymentId = deploymentId;
        }
        
        public DeploymentId DeploymentId { get; private set; }
        /// <summary>
        /// Builds a new one-element array on every read, holding the same path used for the
        /// manifest key.
        /// </summary>
        public IEnumerable<AttachmentReference> AttachmentReferences => new[]
        {
            GetAttachmentReference()
        };
        
        private AttachmentReference GetAttachmentReference()
        {
            return new AttachmentReference
            {
                Key = ManifestFilePath(ApplicationInstanceId, Id),
            };
        }

        public static string EncryptedAttachmentDirectoryName => AttachmentStoreManifestRepository.LiveObjectStatusRootEncryptedAttachmentDirectoryName + "/DesiredResources";
        private static string ManifestFilePath(
            ApplicationInstanceId applicationInstanceId,
            DesiredResourceId id)
        {
            // For application instance id A and resource id R, the result is the directory name,
            // then A, then R, joined by Path.Combine.
            return Path.Combine(EncryptedAttachmentDirectoryName, applicationInstanceId.Value.ToString(), id.Value.ToString());
        }

        public ManifestAttachmentKey GetManifestAttachmentKey()
        {
            return GetManifestAttachmentKey(ApplicationInstanceId, Id);
        }

        /// <summary>
        /// Lets callers compute the key from ids alone, without a loaded resource; because the key
        /// comes from ForAttachmentStoreOnly, no manifest id is attached.
        /// </summary>
        public static ManifestAttachmentKey GetManifestAttachmentKey(
            ApplicationInstanceId applicationInstanceId,
            DesiredResourceId id)
        {
            return ManifestAttachmentKey.ForAttachmentStoreOnly(ManifestFilePath(applicationInstanceId, id));
        }
    }
}
