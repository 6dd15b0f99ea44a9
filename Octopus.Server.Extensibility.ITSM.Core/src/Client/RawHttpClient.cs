/*
 * Sends JSON over a supplied HttpClient and turns responses into typed results or
 * HttpRequestExceptions. Every request runs through one Polly retry pipeline. Payloads are
 * serialized with shared Newtonsoft settings that include private members, tiny types and enums as
 * strings. Typed calls pass through HandleResponse, which checks the content type, then the
 * status, then deserializes. The untyped Post accepts only 204, and Delete accepts any success
 * status.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Octopus.Core.RelationalStorage;
using Octopus.TinyTypes.Json;
using Polly;

namespace Octopus.Server.Extensibility.ITSM.Core.Client;

public class RawHttpClient : IHttpClient
{
    private readonly HttpClient client;
    /// <summary>
    /// Built once per instance and reused by every request method.
    /// </summary>
    private readonly ResiliencePipeline<HttpResponseMessage> retryPolicy;

    /// <summary>
    /// The field initializer runs per instance, so the converters added in the constructor never
    /// accumulate across instances.
    /// </summary>
    protected readonly JsonSerializerSettings JsonSerializerSettings = new()
    {
        ContractResolver = new PrivateMemberContractResolver()
    };

    public RawHttpClient(HttpClient client)
    {
        this.client = client;
        JsonSerializerSettings.Converters.Add(new TinyTypeJsonConverter());
        // Enums are written and read as their names rather than numbers.
        JsonSerializerSettings.Converters.Add(new StringEnumConverter());

        // Uses the default HttpRetryStrategyOptions, so retries follow the library defaults for
        // transient HTTP failures.
        retryPolicy = new ResiliencePipelineBuilder<HttpResponseMessage>().AddRetry(new Microsoft.Extensions.Http.Resilience.HttpRetryStrategyOptions())
                                                                          .Build();
    }

    /// <summary>
    /// Throws when the HttpClient was given no base address.
    /// </summary>
    public Uri BaseAddress => client.BaseAddress ?? throw new Exception("HttpClient not initialized");

    public async Task<T> Get<T>(string path, CancellationToken ctx)
    {
        var response = await retryPolicy.ExecuteAsync(async ct => await client.GetAsync(path, ct), ctx);

        return await HandleResponse<T>(response, ctx);
    }

    public async Task<T> Get<T>(string path, IEnumerable<KeyValuePair<string, string>> queryParameters, CancellationToken ctx)
    {
        // Query parameters are URL-encoded and appended: path "api/x" with (a,"1") and (b,"2")
        // becomes "api/x?a=1&b=2". With no parameters the path is unchanged.
        var query = new Microsoft.AspNetCore.Http.Extensions.QueryBuilder(queryParameters);

        return await Get<T>(path + query.ToQueryString(), ctx);
    }

    public async Task<TResult> Post<TPayload, TResult>(string path, TPayload payload, CancellationToken ctx)
    {
        var content = CreatePayload(payload);

        var response = await retryPolicy.ExecuteAsync(async ct => await client.PostAsync(path, content, ct), ctx);

        return await HandleResponse<TResult>(response, ctx);
    }

    public async Task Post(string path, object payload, CancellationToken ctx)
    {
        var content = CreatePayload(payload);

        var response = await retryPolicy.ExecuteAsync(async ct => await client.PostAsync(path, content, ct), ctx);

        // Only 204 No Content is accepted, so a 200 with a body, or any error status, throws here.
        if (response.StatusCode != System.Net.HttpStatusCode.NoContent)
        {
            throw new HttpRequestException(
                ExceptionHelper.GetHttpExceptionMessage(response.StatusCode, "Content was available, but should not have been"));
        }
    }

    public async Task<TResult> Patch<TPayload, TResult>(string path, TPayload payload, CancellationToken ctx)
    {
        var content = CreatePayload(payload);

        var response = await retryPolicy.ExecuteAsync(async ct => await client.PatchAsync(path, content, ct), ctx);

        return await HandleResponse<TResult>(response, ctx);
    }

    public async Task<TResult> Put<TPayload, TResult>(string path, TPayload payload, CancellationToken ctx)
    {
        var content = CreatePayload(payload);

        var response = await retryPolicy.ExecuteAsync(async ct => await client.PutAsync(path, content, ct), ctx);

        return await HandleResponse<TResult>(response, ctx);
    }

    public async Task Delete(string path, CancellationToken ctx)
    {
        var response = await retryPolicy.ExecuteAsync(async ct => await client.DeleteAsync(path, ct), ctx);
        // The body of a successful delete is never read or checked.
        await CheckResponse(response, ctx);
    }

    private async Task CheckResponse(HttpResponseMessage response, CancellationToken ctx)
    {
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExceptionHelper.GetHttpExceptionMessage(response, ctx));
    }

    void CheckResponseContentType(HttpResponseMessage response)
    {
        // The media type must be exactly application/json. This runs before the status check, so a
        // failed call that returns HTML reports "Unexpected response" with its status code.
        if (response.Content.Headers.ContentType?.MediaType != "application/json")
        {
            throw new HttpRequestException(ExceptionHelper.GetHttpExceptionMessage(
                response.StatusCode, "Unexpected response"));
        }
    }

    async Task<T> HandleResponse<T>(HttpResponseMessage response, CancellationToken ctx)
    {
        CheckResponseContentType(response);
        await CheckResponse(response, ctx);
        var responseBody = await response.Content.ReadAsStringAsync(ctx);

        try
        {
            var result = JsonConvert.DeserializeObject<T>(responseBody, JsonSerializerSettings!);

            // A body such as "null" deserializes to null and is rejected here rather than
            // returned.
            if (result == null)
                throw new HttpRequestException(ExceptionHelper.GetHttpExceptionMessage(response.StatusCode, responseBody));

            return result;
        }
        catch (JsonException)
        {
            // Sometimes, although the status code is valid, it returns an error and is not in the correct response format. See if we can handle that gracefully.
            throw new HttpRequestException(ExceptionHelper.GetHttpExceptionMessage(response.StatusCode, "Incorrectly formed response body: " + responseBody));
        }
    }

    HttpContent CreatePayload<TPayload>(TPayload payload)
    {
        // Uses the same serializer settings as deserialization, so private members and string
        // enums round-trip consistently.
        return new StringContent(JsonConvert.SerializeObject(payload, JsonSerializerSettings), Encoding.UTF8, "application/json");
    }
    
    public void Dispose()
    {
        // The class owns the injected HttpClient and disposes it along with itself.
        client.Dispose();
    }
}
