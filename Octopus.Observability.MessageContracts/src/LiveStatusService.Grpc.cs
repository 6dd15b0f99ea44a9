#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using Octopus.Observability.MessageContracts;
using grpc = global::Grpc.Core;

namespace Octopus.Observability.MessageContracts {
  public static partial class LiveStatusService
  {
    /// <summary>
    /// Package-qualified service name sent on every call; changing it breaks compatibility with
    /// servers that have not been rebuilt.
    /// </summary>
    static readonly string __ServiceName = "octopus.observability.LiveStatusService";

    /// <summary>
    /// Request bytes are produced by ToByteArray and read back by the generated Parser, so both
    /// sides must be built from the same message definition; unknown fields survive the round trip
    /// instead of failing the parse.
    /// </summary>
    static readonly grpc::Marshaller<global::Octopus.Observability.MessageContracts.PublishResourceStatusRequest> __Marshaller_octopus_observability_PublishResourceStatusRequest = grpc::Marshallers.Create((arg) => global::Google.Protobuf.MessageExtensions.ToByteArray(arg), global::Octopus.Observability.MessageContracts.PublishResourceStatusRequest.Parser.ParseFrom);
    /// <summary>
    /// The response has no fields of its own, so an empty payload parses to a default instance.
    /// </summary>
    static readonly grpc::Marshaller<global::Octopus.Observability.MessageContracts.PublishResourceStatusResponse> __Marshaller_octopus_observability_PublishResourceStatusResponse = grpc::Marshallers.Create((arg) => global::Google.Protobuf.MessageExtensions.ToByteArray(arg), global::Octopus.Observability.MessageContracts.PublishResourceStatusResponse.Parser.ParseFrom);

    /// <summary>
    /// Unary: one request, one response. The full method name is the service name plus
    /// "PublishStatusForResource", and it must match the server's registration exactly or the call
    /// fails as unimplemented.
    /// </summary>
    static readonly grpc::Method<global::Octopus.Observability.MessageContracts.PublishResourceStatusRequest, global::Octopus.Observability.MessageContracts.PublishResourceStatusResponse> __Method_PublishStatusForResource = new grpc::Method<global::Octopus.Observability.MessageContracts.PublishResourceStatusRequest, global::Octopus.Observability.MessageContracts.PublishResourceStatusResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "PublishStatusForResource",
        __Marshaller_octopus_observability_PublishResourceStatusRequest,
        __Marshaller_octopus_observability_PublishResourceStatusResponse);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      // Index 0 assumes this service is the first one declared in the reflection descriptor;
      // adding a service ahead of it in the schema would change the index.
      get { return global::Octopus.Observability.MessageContracts.LiveStatusServiceReflection.Descriptor.Services[0]; }
    }

    /// <summary>Client for LiveStatusService</summary>
    public partial class LiveStatusServiceClient : grpc::ClientBase<LiveStatusServiceClient>
    {
      /// <summary>Creates a new client for LiveStatusService</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      public LiveStatusServiceClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for LiveStatusService that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      public LiveStatusServiceClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      protected LiveStatusServiceClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      protected LiveStatusServiceClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

        /// <param name="request">The request to send to the server.</param>
        /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
        /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
        /// <param name="cancellationToken">An optional token for canceling the call.</param>
        /// <returns>The response received from the server.</returns>
        public virtual global::Octopus.Observability.MessageContracts.PublishResourceStatusResponse PublishStatusForResource(global::Octopus.Observability.MessageContracts.PublishResourceStatusRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        // Folds the optional headers, deadline and token into CallOptions; null headers and a null
        // deadline mean no extra metadata and no time limit.
        return PublishStatusForResource(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
        /// <param name="request">The request to send to the server.</param>
        /// <param name="options">The options for the call.</param>
        /// <returns>The response received from the server.</returns>
        public virtual global::Octopus.Observability.MessageContracts.PublishResourceStatusResponse PublishStatusForResource(global::Octopus.Observability.MessageContracts.PublishResourceStatusRequest request, grpc::CallOptions options)
      {
        // Blocking variant: the calling thread waits for the server's reply, so a deadline or
        // cancellation token in options is the only way to bound the wait. The null host lets the
        // channel's own target be used.
        return CallInvoker.BlockingUnaryCall(__Method_PublishStatusForResource, null, options, request);
      }
        /// <param name="request">The request to send to the server.</param>
        /// <param name="headers">The initial metadata to send with the call. This parameter is optional.</param>
        /// <param name="deadline">An optional deadline for the call. The call will be cancelled if deadline is hit.</param>
        /// <param name="cancellationToken">An optional token for canceling the call.</param>
        /// <returns>The call object.</returns>
        public virtual grpc::AsyncUnaryCall<global::Octopus.Observability.MessageContracts.PublishResourceStatusResponse> PublishStatusForResourceAsync(global::Octopus.Observability.MessageContracts.PublishResourceStatusRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        // Same folding as the blocking overload, then hands off to the asynchronous path.
        return PublishStatusForResourceAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
        /// <param name="request">The request to send to the server.</param>
        /// <param name="options">The options for the call.</param>
        /// <returns>The call object.</returns>
        public virtual grpc::AsyncUnaryCall<global::Octopus.Observability.MessageContracts.PublishResourceStatusResponse> PublishStatusForResourceAsync(global::Octopus.Observability.MessageContracts.PublishResourceStatusRequest request, grpc::CallOptions options)
      {
        // Returns at once; the response, status and trailers arrive through the AsyncUnaryCall.
        // Errors surface as an RpcException when the call is awaited, not here.
        return CallInvoker.AsyncUnaryCall(__Method_PublishStatusForResource, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      protected override LiveStatusServiceClient NewInstance(ClientBaseConfiguration configuration)
      {
        // Used by the base class when it derives a reconfigured client, for example with extra
        // call options, so every derived client stays a LiveStatusServiceClient.
        return new LiveStatusServiceClient(configuration);
      }
    }

  }
}
#endregion
