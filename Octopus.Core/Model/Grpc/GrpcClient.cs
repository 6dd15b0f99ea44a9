/*
 * A gRPC client identity and the token it authenticates with. Only the token can change, by
 * replacement.
 */
using System;
using System.Security.Cryptography;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Grpc;

namespace Octopus.Core.Model.Grpc;

/// <summary>A client of the server's gRPC services and the token it authenticates with.</summary>
public class GrpcClient(GrpcClientId clientId, string authenticationToken, GrpcClientType clientType) : IId<GrpcClientId>
{
    /// <summary>
    /// Id is ClientId under the name that IId requires.
    /// </summary>
    public GrpcClientId Id => ClientId;
    public GrpcClientId ClientId { get; } = clientId;
    public string AuthenticationToken { get; private set; } = authenticationToken;
    public GrpcClientType ClientType { get; } = clientType;

    /// <summary>
    /// Encodes 32 bytes from the cryptographic random generator as Base64, which gives a
    /// 44-character string ending in one '='.
    /// </summary>
    public static string GenerateAuthenticationToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    /// <summary>
    /// The old token is simply replaced.
    /// </summary>
    public void UpdateAuthenticationToken(string authenticationToken) => AuthenticationToken = authenticationToken;
}
