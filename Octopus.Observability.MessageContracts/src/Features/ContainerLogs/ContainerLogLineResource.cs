/*
 * One log line, built from an Instant timestamp and a message; Json.NET uses the
 * JsonConstructor-marked constructor when deserializing it.
 */
using Newtonsoft.Json;
using NodaTime;

namespace Octopus.Observability.MessageContracts.Features.ContainerLogs;

public class ContainerLogLineResource
{
    protected ContainerLogLineResource() { }

    [JsonConstructor]
    public ContainerLogLineResource(Instant timestamp, string message)
    {
        Timestamp = timestamp;
        Message = message;
    }
    
    public Instant Timestamp { get; private set; }
    public string Message { get; private set; }
}
