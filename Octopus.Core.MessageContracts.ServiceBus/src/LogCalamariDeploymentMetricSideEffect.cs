/*
 * Side effect recording one named metric value for an operation; all its fields are optional
 * strings.
 */
using Octopus.ServiceBus.Abstractions;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public class LogCalamariDeploymentMetricSideEffect : ISideEffect
    {
        public string? OperationId { get; set; }
        public string? MetricName { get; set; }
        public string? MetricValue { get; set; }
    }
}
