/*
 * A worker pool named in an import archive, and whether it is dynamic.
 */
namespace Octopus.Core.Features.Projects.MessageContracts;

public record WorkerPoolSummary(string Name, bool IsDynamic);
