/*
 * A typed string id with no generated default, wrapped from a string by ToModellingExecutionId. It
 * can be read back as a DeploymentId or as a plain string.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.TinyTypes;

namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.TinyType
{
    public class ModellingExecutionId : CaseInsensitiveStringTinyType, IIdTinyType
    {
        internal ModellingExecutionId(string value) : base(value)
        {
        }
    }
    
    public static class ModellingExecutionIdExtensionMethods
    {
        public static ModellingExecutionId ToModellingExecutionId(this string value)
        {
            return new ModellingExecutionId(value);
        }
        
        public static DeploymentId ToDeploymentId(this ModellingExecutionId value)
        {
            return value.Value.ToDeploymentId();
        }
        
        /// <summary>
        /// Returns the raw string rather than a typed id. ToDeploymentId, by contrast, re-wraps the
        /// same string through the string extension of that name.
        /// </summary>
        public static string ToRunbookRunId(this ModellingExecutionId value)
        {
            return value.Value;
        }
    }
}
