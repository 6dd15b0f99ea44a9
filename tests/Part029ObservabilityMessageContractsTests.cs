/*
 * Checks the observability message contracts generated from protobuf: messages round-trip through
 * their binary form and format as JSON, a server command travels as one case of a oneof, and
 * conversion helpers check ids and map result enums.
 */
using System;
using Google.Protobuf;
using Octopus.Observability.MessageContracts;
using Octopus.Observability.MessageContracts.Features.Events;
using Octopus.Observability.MessageContracts.Features.Kubernetes;

namespace Octopus.Tests;

public class Part029ObservabilityMessageContractsTests
{
    [Fact]
    public void AnAgentReportSurvivesTheWireAndDescribesItselfThroughItsDescriptor()
    {
        // Fills nested messages, a repeated field of present resources and one of missing
        // resources, so the round trip covers each of them.
        var request = new ReplaceMonitoredResourcesRequest
        {
            ApplicationInstanceId = new Octopus.Observability.MessageContracts.ApplicationInstanceId { Value = Guid.NewGuid().ToString() },
            ClusterId = new ClusterId { Value = "Machines-1" },
            PresentMonitoredResources =
            {
                new PresentMonitoredResource
                {
                    DesiredResourceId = new Octopus.Observability.MessageContracts.DesiredResourceId { Value = "d-1" },
                    ResourceUuid = new UUID { Value = Guid.NewGuid().ToString() },
                    ResourceDetails = new ResourceDetails { Name = "web", KubernetesNamespace = "prod", GroupVersionKind = new GroupVersionKind { Group = "apps", Version = "v1", Kind = "Deployment" } },
                    ResourceStatus = new ResourceStatus { ResourceStatusCode = ResourceStatusCode.Healthy },
                    ResourceSyncStatus = new SyncStatus { SyncStatusCode = SyncStatusCode.Outofsync, JsonPatch = "[]" },
                    Manifest = new YamlManifest { Value = "kind: Deployment" }
                }
            },
            MissingMonitoredResources = { new MissingMonitoredResource { DesiredResourceId = new Octopus.Observability.MessageContracts.DesiredResourceId { Value = "d-2" } } }
        };

        // Serializes to bytes and parses them back with the message type's own Parser.
        var parsed = ReplaceMonitoredResourcesRequest.Parser.ParseFrom(request.ToByteArray());

        // Generated messages compare by field values, so this holds only if every field survived
        // the round trip.
        Assert.Equal(request, parsed);
        Assert.Equal("Deployment", parsed.PresentMonitoredResources[0].ResourceDetails.GroupVersionKind.Kind);
        var json = JsonFormatter.Default.Format(parsed);
        // The JSON formatter names fields in lower camel case and writes enum values by their
        // protobuf names.
        Assert.Contains("\"resourceSyncStatus\": { \"syncStatusCode\": \"SYNC_STATUS_CODE_OUTOFSYNC\"", json);
        Assert.Equal("octopus.observability.LiveStatusService", LiveStatusService.Descriptor.FullName);
        Assert.Equal("PublishStatusForResource", LiveStatusService.Descriptor.Methods[0].Name);
    }

    [Fact]
    public void AServerCommandTravelsInItsStreamAsTheOneCaseSet()
    {
        // Setting one case of the command oneof is enough; the other cases stay unset.
        var stream = new ServerToClientStream { PruneOtherVersionsCommand = new PruneOtherVersionsCommand { ClusterId = new ClusterId { Value = "Machines-1" }, Version = new Octopus.Observability.MessageContracts.Version { Value = "Deployments-7" } } };

        var parsed = ServerToClientStream.Parser.ParseFrom(stream.ToByteArray());

        // CommandCase tells the receiver which command the stream carries.
        Assert.Equal(ServerToClientStream.CommandOneofCase.PruneOtherVersionsCommand, parsed.CommandCase);
        Assert.Equal("Deployments-7", parsed.PruneOtherVersionsCommand.Version.Value);
        // ToString of a generated message gives its JSON form, so the case's field name appears in
        // it.
        Assert.Contains("\"pruneOtherVersionsCommand\"", parsed.ToString());
    }

    [Fact]
    public void IdsThatAreNotGuidsAreRefusedAndNullPassesThrough()
    {
        var id = Guid.NewGuid();

        // A GUID string converts and keeps the same Guid value.
        Assert.Equal(id, id.ToString().ToKubernetesMonitoredResourceId().Value);
        // Null converts to null instead of throwing.
        Assert.Null(((string?)null).ToKubernetesMonitoredResourceId());
        // Text that is not a GUID throws ArgumentException, for the resource id and the session id
        // alike.
        Assert.Throws<ArgumentException>(() => "abc".ToKubernetesMonitoredResourceId());
        Assert.Equal(id, ResourceEventsSessionId.FromSessionId(new SessionId { Value = id.ToString() }).Value);
        Assert.Throws<ArgumentException>(() => ResourceEventsSessionId.FromSessionId(new SessionId { Value = "abc" }));
    }

    [Fact]
    public void EachDesiredResourceResultMapsToItsOwnNameAndAnUnknownValueIsRefused()
    {
        // Every defined result maps to a value holding its own enum name.
        foreach (var result in Enum.GetValues<UpdateDesiredResourceResponseResultEnum>())
            Assert.Equal(result.ToString(), result.ToKubernetesManifestAppliedResponseResult().Value);

        // An undefined value, 99 here, throws ArgumentOutOfRangeException.
        Assert.Throws<ArgumentOutOfRangeException>(() => ((UpdateDesiredResourceResponseResultEnum)99).ToKubernetesManifestAppliedResponseResult());
    }
}
