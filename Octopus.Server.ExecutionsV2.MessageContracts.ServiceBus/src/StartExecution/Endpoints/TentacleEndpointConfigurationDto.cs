/*
 * Holds how to reach a Tentacle: its Uri, the thumbprint it is expected to present, and the
 * communication mode. All three are set in the constructor and read-only outside the class.
 */
namespace Octopus.Server.ExecutionsV2.MessageContracts.ServiceBus.StartExecution.Endpoints;

public class TentacleEndpointConfigurationDto
{
    public TentacleEndpointConfigurationDto(Uri uri, string thumbprint, ExecutionsTentacleCommunicationMode tentacleCommunicationMode)
    {
        Uri = uri;
        Thumbprint = thumbprint;
        TentacleCommunicationMode = tentacleCommunicationMode;
    }

    public Uri Uri { get; private set; }
    public string Thumbprint { get; private set; }

    public ExecutionsTentacleCommunicationMode TentacleCommunicationMode { get; private set; }
}
