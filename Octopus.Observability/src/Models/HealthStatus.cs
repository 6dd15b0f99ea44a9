/*
 * Pairs a health status code with a message, and converts a code to
 * KubernetesResourceHealthStatus.
 */
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Models
{
    public class HealthStatus
    {
        public HealthStatus(HealthStatusCode code, string message)
        {
            Code = code;
            Message = message;
        }
        
        public HealthStatusCode Code { get; private set; }
        /// <summary>
        /// Declared nullable, so callers reading the message must handle null.
        /// </summary>
        public string? Message { get; private set; }
    }
    
    public static class HealthStatusCodeExtensionMethods
    {
        public static KubernetesResourceHealthStatus ToKubernetesResourceHealthStatus(this HealthStatusCode value)
        {
            // Converts through the code's string form, so renaming a HealthStatusCode member
            // changes the string handed to the string-based conversion.
            return value.ToString().ToKubernetesResourceHealthStatus();
        }
    }
}
