namespace Octopus.Server.MessageContracts.Grpc;

/// <summary>A message sent over a gRPC stream that expects one reply, paired with it by RequestId.</summary>
public interface IHaveUnaryRequestId
{
    string RequestId { get; }
}
