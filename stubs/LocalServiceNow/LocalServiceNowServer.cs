// Local replacement for a ServiceNow instance (an outside server that can't be had here). On 127.0.0.1 it
// serves the calls of the ServiceNow integration's client: the OAuth password grant (/oauth_token.do), and,
// for a bearer token it issued, the change REST API: the change models, changes created as normal,
// emergency or standard (from a standard change template), read by sys_id, queried with sysparm_query
// (=, !=, LIKE, NOTLIKE, IN joined by ^ and ^OR), updated (fields, work notes, state moves along the
// change's states) and their next states; and the standard change templates, queried likewise. It keeps
// the changes it is sent in memory.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LocalServiceNow;

/// <summary>
/// Changes live only in this list, so everything sent is lost when the server is disposed, and no
/// data is seeded apart from the named templates.
/// </summary>
public sealed class LocalServiceNowServer : IAsyncDisposable
{
    /// <summary>The change states, by value, with their labels.</summary>
    static readonly Dictionary<int, string> StateLabels = new()
    {
        [-5] = "New", [-4] = "Assess", [-3] = "Authorize", [-2] = "Scheduled", [-1] = "Implement", [0] = "Review", [3] = "Closed", [4] = "Canceled"
    };

    /// <summary>The states a change of each type goes through, in order; an open change may also be canceled.</summary>
    static readonly Dictionary<string, int[]> Flows = new(StringComparer.OrdinalIgnoreCase)
    {
        ["normal"] = [-5, -4, -3, -2, -1, 0, 3],
        ["emergency"] = [-5, -3, -2, -1, 0, 3],
        ["standard"] = [-5, -2, -1, 0, 3]
    };

    readonly WebApplication app;
    readonly (string Username, string Password) user;
    readonly (string ClientId, string ClientSecret) client;
    readonly ConcurrentDictionary<string, bool> tokens = new();
    readonly List<JsonObject> changes = new();
    readonly List<JsonObject> templates;

    LocalServiceNowServer(WebApplication app, (string, string) user, (string, string) client, IEnumerable<string> templateNames)
    {
        this.app = app;
        this.user = user;
        this.client = client;
        templates = templateNames.Select(name => new JsonObject { ["sys_id"] = NewSysId(), ["name"] = name, ["active"] = true }).ToList();
    }

    /// <summary>The instance's address (the integration's base URL).</summary>
    public string BaseUrl { get; private set; } = string.Empty;

    /// <summary>The changes it was sent, each with its fields (state by value) and work notes.</summary>
    public IReadOnlyList<JsonObject> Changes
    {
        get
        {
            lock (changes)
                return changes.Select(c => (JsonObject)c.DeepClone()).ToList();
        }
    }

    /// <summary>
    /// Starts the instance with its one user and OAuth client and its active standard change templates;
    /// a port of 0 in the address takes a free port.
    /// </summary>
    public static async Task<LocalServiceNowServer> StartAsync(string url, (string Username, string Password) user, (string ClientId, string ClientSecret) client, params string[] templateNames)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var app = builder.Build();
        var server = new LocalServiceNowServer(app, user, client, templateNames);
        app.MapPost("/oauth_token.do", server.Token);
        app.Use(server.RequireToken);
        app.MapGet("/api/sn_chg_rest/change/model", () => Result(new JsonArray(Flows.Keys.Select(k => (JsonNode)Record(new JsonObject { ["sys_id"] = k, ["name"] = k })).ToArray())));
        app.MapGet("/api/sn_chg_rest/change/standard/template", (string? sysparm_query) => Result(new JsonArray(server.Query(server.templates, sysparm_query).Select(t => (JsonNode)Record(t)).ToArray())));
        app.MapPost("/api/sn_chg_rest/change/standard/{templateSysId}", server.CreateStandard);
        app.MapPost("/api/sn_chg_rest/change/{type}", (string type, HttpContext context) => server.Create(type, context));
        app.MapGet("/api/sn_chg_rest/change", (string? sysparm_query) => Result(new JsonArray(server.Query(server.changes, sysparm_query).Select(c => (JsonNode)Record(c)).ToArray())));
        app.MapGet("/api/sn_chg_rest/change/{sysId}", (string sysId) => server.Find(sysId) is { } change ? Result(Record(change)) : NotFound(sysId));
        app.MapGet("/api/sn_chg_rest/change/{sysId}/nextstates", server.NextStates);
        app.MapMethods("/api/sn_chg_rest/change/{sysId}", new[] { "PATCH" }, server.Update);
        await app.StartAsync();
        server.BaseUrl = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First().TrimEnd('/');
        return server;
    }

    async Task<IResult> Token(HttpRequest request)
    {
        var form = await request.ReadFormAsync();
        if (form["grant_type"] != "password" || form["client_id"] != client.ClientId || form["client_secret"] != client.ClientSecret
            || form["username"] != user.Username || form["password"] != user.Password)
            return Results.Json(new { error = "access_denied", error_description = "Invalid client or user credentials" }, statusCode: StatusCodes.Status401Unauthorized);

        var token = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        // Each token issued stays valid for the server's whole lifetime, because expires_in is
        // never enforced, and no refresh_token is returned, unlike ServiceNow's password grant.
        tokens[token] = true;
        return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 1800, scope = "useraccount" });
    }

    async Task RequireToken(HttpContext context, RequestDelegate next)
    {
        var authorization = context.Request.Headers.Authorization.ToString();
        if (context.Request.Path.StartsWithSegments("/api") && !(authorization.StartsWith("Bearer ") && tokens.ContainsKey(authorization["Bearer ".Length..])))
        {
            await Error(StatusCodes.Status401Unauthorized, "User Not Authenticated").ExecuteAsync(context);
            return;
        }

        await next(context);
    }

    Task<IResult> CreateStandard(string templateSysId, HttpContext context) =>
        templates.Any(t => (string?)t["sys_id"] == templateSysId && (bool)t["active"]!)
            ? Create("standard", context, templateSysId)
            : Task.FromResult(Error(StatusCodes.Status400BadRequest, $"No active standard change template with sys_id {templateSysId}"));

    async Task<IResult> Create(string type, HttpContext context, string? templateSysId = null)
    {
        if (!Flows.ContainsKey(type))
            return Error(StatusCodes.Status400BadRequest, $"Unknown change type {type}");

        var body = await ReadBody(context);
        lock (changes)
        {
            var change = new JsonObject { ["sys_id"] = NewSysId(), ["number"] = $"CHG{changes.Count + 1:D7}", ["type"] = type.ToLowerInvariant(), ["state"] = -5, ["active"] = true, ["work_notes"] = new JsonArray() };
            // Only the template's sys_id is stored on the change, and none of the template's field
            // values are copied onto it, unlike a standard change created from a template in
            // ServiceNow.
            if (templateSysId != null)
                change["std_change_producer_version"] = templateSysId;
            foreach (var (field, value) in body.Where(f => f.Key is not ("state" or "sys_id" or "number" or "type" or "work_notes")))
                change[field] = value?.DeepClone();
            changes.Add(change);
            return Result(Record(change));
        }
    }

    async Task<IResult> Update(string sysId, HttpContext context)
    {
        var body = await ReadBody(context);
        lock (changes)
        {
            var change = Find(sysId);
            if (change == null)
                return NotFound(sysId);

            if (body["state"] is { } requested)
            {
                var state = StateOf(requested.ToString());
                // Here a change may only move to the next state of its type's flow or to Canceled,
                // with no approval or other condition checked, unlike ServiceNow, where leaving
                // Authorize waits for approval.
                if (state == null || !NextStatesOf(change).Contains(state.Value))
                    return Error(StatusCodes.Status400BadRequest, $"Change {change["number"]} cannot move from {StateLabels[(int)change["state"]!]} to {requested}");
                change["state"] = state.Value;
                change["active"] = state.Value is not (3 or 4);
            }

            if (body["work_notes"] is { } note)
                change["work_notes"]!.AsArray().Add(note.ToString());
            foreach (var (field, value) in body.Where(f => f.Key is not ("state" or "sys_id" or "number" or "type" or "work_notes" or "active")))
                change[field] = value?.DeepClone();
            return Result(Record(change));
        }
    }

    IResult NextStates(string sysId)
    {
        lock (changes)
        {
            var change = Find(sysId);
            if (change == null)
                return NotFound(sysId);
            var from = (int)change["state"]!;
            var next = NextStatesOf(change);
            return Result(new JsonObject
            {
                ["available_states"] = new JsonArray(next.Select(s => (JsonNode)s.ToString()).ToArray()),
                ["state_label"] = new JsonObject(StateLabels.Select(s => KeyValuePair.Create(s.Key.ToString(), (JsonNode?)s.Value))),
                ["state_transitions"] = new JsonArray(next.Select(to => (JsonNode)new JsonArray(new JsonObject
                {
                    ["from_state"] = from.ToString(),
                    ["to_state"] = to.ToString(),
                    ["display_value"] = $"{StateLabels[from]} to {StateLabels[to]}",
                    ["transition_available"] = true,
                    ["automatic_transition"] = false,
                    ["conditions"] = new JsonArray(new JsonObject { ["passed"] = true, ["condition"] = new JsonObject { ["name"] = $"Move to {StateLabels[to]}" } })
                })).ToArray())
            });
        }
    }

    /// <summary>The state after the change's present one in its type's flow; an open change may also be canceled.</summary>
    static int[] NextStatesOf(JsonObject change)
    {
        var flow = Flows[(string)change["type"]!];
        var index = Array.IndexOf(flow, (int)change["state"]!);
        if (index < 0 || index == flow.Length - 1)
            return [];
        return [flow[index + 1], 4];
    }

    static int? StateOf(string valueOrLabel) =>
        int.TryParse(valueOrLabel, out var value) && StateLabels.ContainsKey(value) ? value
            : StateLabels.Where(s => s.Value.Equals(valueOrLabel, StringComparison.OrdinalIgnoreCase)).Select(s => (int?)s.Key).FirstOrDefault();

    JsonObject? Find(string sysId)
    {
        lock (changes)
            return changes.FirstOrDefault(c => (string?)c["sys_id"] == sysId);
    }

    /// <summary>
    /// The records matching an encoded query: conditions joined by ^ (and) and ^OR (or, binding first),
    /// each "field", an operator (=, !=, LIKE, NOTLIKE, IN) and the value; no query matches all.
    /// </summary>
    List<JsonObject> Query(List<JsonObject> records, string? query)
    {
        var groups = string.IsNullOrEmpty(query)
            ? new List<List<string>>()
            : query.Split('^').Aggregate(new List<List<string>>(), (all, term) =>
            {
                if (term.StartsWith("OR") && all.Count > 0)
                    all[^1].Add(term[2..]);
                else
                    all.Add([term]);
                return all;
            });
        lock (records)
            return records.Where(r => groups.All(g => g.Any(condition => Matches(r, condition)))).ToList();
    }

    static bool Matches(JsonObject record, string condition)
    {
        // Only these five operators are understood. Any other term, such as ORDERBY sorting or the
        // STARTSWITH operator that ServiceNow's encoded queries accept, matches no record, so such
        // a term alone in its group empties the result. A dotted field is looked up as one literal
        // key, not by following references, and so compares as an empty string.
        var match = Regex.Match(condition, "^([a-z0-9_.]+)(!=|=|NOTLIKE|LIKE|IN)(.*)$");
        if (!match.Success)
            return false;
        var actual = record[match.Groups[1].Value] is { } node ? Text(node) : string.Empty;
        var value = match.Groups[3].Value;
        return match.Groups[2].Value switch
        {
            "=" => string.Equals(actual, value, StringComparison.OrdinalIgnoreCase),
            "!=" => !string.Equals(actual, value, StringComparison.OrdinalIgnoreCase),
            "LIKE" => actual.Contains(value, StringComparison.OrdinalIgnoreCase),
            "NOTLIKE" => !actual.Contains(value, StringComparison.OrdinalIgnoreCase),
            _ => value.Split(',').Contains(actual, StringComparer.OrdinalIgnoreCase)
        };
    }

    /// <summary>A record as the API answers it: each field with its value and display value.</summary>
    static JsonObject Record(JsonObject fields) =>
        new(fields.Where(f => f.Key != "work_notes").Select(f => KeyValuePair.Create(f.Key, (JsonNode?)new JsonObject
        {
            ["value"] = f.Value?.DeepClone(),
            ["display_value"] = f.Key == "state" ? StateLabels[(int)f.Value!] : f.Value is null ? null : Text(f.Value)
        })));

    static string Text(JsonNode node) => node.GetValueKind() is JsonValueKind.True or JsonValueKind.False ? node.ToString().ToLowerInvariant() : node.ToString();

    static async Task<JsonObject> ReadBody(HttpContext context) =>
        await JsonSerializer.DeserializeAsync<JsonObject>(context.Request.Body) ?? new JsonObject();

    static string NewSysId() => Guid.NewGuid().ToString("N");

    static IResult Result(JsonNode result) => Results.Json(new JsonObject { ["result"] = result });

    static IResult NotFound(string sysId) => Error(StatusCodes.Status404NotFound, $"No change with sys_id {sysId}");

    static IResult Error(int status, string message) =>
        Results.Json(new JsonObject { ["error"] = new JsonObject { ["message"] = message, ["detail"] = message }, ["status"] = "failure" }, statusCode: status);

    public async ValueTask DisposeAsync() => await app.DisposeAsync();
}
