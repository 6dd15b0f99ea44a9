/*
 * Identifies a worker pool by id and name and marks whether it is the default pool. Its private
 * setters keep the values fixed once constructed.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution;

public class WorkerPoolDto(string id, string name, bool isDefault)
{
    public string Id { get; private set; } = id;
    public string Name { get; private set; } = name;
    public bool IsDefault { get; private set; } = isDefault;
}
