using Octopus.Core.Model.WorkerPools;

namespace Octopus.Core.RelationalStorage.Converters;

/// <summary>Reads a stored WorkerPool as the concrete type its WorkerPoolType names.</summary>
public class WorkerPoolConverter() : DiscriminatedTypeConverter<WorkerPool>("WorkerPoolType");
