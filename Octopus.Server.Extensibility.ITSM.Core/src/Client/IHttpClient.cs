/*
 * Defines the HTTP operations that change services use against a base address: typed GETs, with or
 * without query parameters, POSTs with or without a result, PATCH and DELETE. Every call takes a
 * cancellation token, and implementations are disposable.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace Octopus.Server.Extensibility.ITSM.Core.Client;

public interface IHttpClient : IDisposable
{
    Uri BaseAddress { get; }
    Task<T> Get<T>(string path, CancellationToken ctx);
    Task<T> Get<T>(string path, IEnumerable<KeyValuePair<string, string>> queryParameters, CancellationToken ctx);
    Task<TResult> Post<TPayload, TResult>(string path, TPayload payload, CancellationToken ctx);
    Task Post(string path, object payload, CancellationToken ctx);
    Task<TResult> Patch<TPayload, TResult>(string path, TPayload payload, CancellationToken ctx);
    Task Delete(string path, CancellationToken ctx);
}
