// Local replacement for Jira Service Management (an outside server that can't be had here). On
// 127.0.0.1 it serves the calls that part 023's client makes: the service desks
// (/rest/servicedeskapi/servicedesk), their request types, the issue types
// (/rest/api/latest/issuetype), and customer requests: create, read, search by summary and state,
// comments. Requests are kept in memory; every call needs Basic credentials of a known user and API
// token. Each desk offers the request types of a new IT service project.
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace JiraServiceManagement;

public sealed class LocalJiraServiceManagement : IAsyncDisposable
{
    const string DoneCategory = "DONE";
    static readonly (string Id, string Name)[] IssueTypes = [("10001", "Change"), ("10002", "Incident"), ("10003", "Service request")];
    static readonly (string Name, string IssueTypeId)[] RequestTypes = [("Request a change", "10001"), ("Report an incident", "10002"), ("Get IT help", "10003")];

    readonly WebApplication app;
    readonly IReadOnlyDictionary<string, string> tokens;
    readonly List<Desk> desks;
    readonly List<CustomerRequest> requests = new();

    record Desk(string Id, string ProjectId, string Key, string Name);

    class CustomerRequest(string issueId, string issueKey, Desk desk, string requestTypeId, JsonObject fields)
    {
        public string IssueId { get; } = issueId;
        public string IssueKey { get; } = issueKey;
        public Desk Desk { get; } = desk;
        public string RequestTypeId { get; } = requestTypeId;
        public JsonObject Fields { get; } = fields;
        /// <summary>
        /// Every request starts in this state, and nothing here ever changes its status, so a
        /// CLOSED_REQUESTS search always comes back empty. The real service moves requests through
        /// workflow transitions.
        /// </summary>
        public string Status { get; set; } = "Waiting for approval";
        public string StatusCategory { get; set; } = "NEW";
        public List<JsonObject> Comments { get; } = new();
    }

    LocalJiraServiceManagement(IReadOnlyDictionary<string, string> tokens, IEnumerable<string> desks, string url)
    {
        this.tokens = tokens;
        this.desks = desks.Select((d, i) => new Desk($"{i + 1}", $"{10000 + i}", d[..d.IndexOf(':')], d[(d.IndexOf(':') + 1)..])).ToList();
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        app = builder.Build();
        app.Use(async (context, next) =>
        {
            if (!SignedIn(context.Request))
            {
                await Error(401, "Client must be authenticated to access this resource.").ExecuteAsync(context);
                return;
            }
            await next(context);
        });
        Map(app);
    }

    /// <summary>The address it listens on, e.g. http://127.0.0.1:5123/: the connection's base URL.</summary>
    public Uri BaseAddress => new(app.Urls.First().TrimEnd('/') + "/");

    /// <summary>
    /// Starts serving; <paramref name="tokens"/> maps each user name to its API token, each desk is
    /// "KEY:project name"; port 0 picks a free port.
    /// </summary>
    public static async Task<LocalJiraServiceManagement> Start(IReadOnlyDictionary<string, string> tokens, IEnumerable<string> desks, string url = "http://127.0.0.1:0")
    {
        var server = new LocalJiraServiceManagement(tokens, desks, url);
        await server.app.StartAsync();
        return server;
    }

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync() => await app.DisposeAsync();

    void Map(IEndpointRouteBuilder e)
    {
        e.MapGet("/rest/api/latest/issuetype", () => Results.Json(IssueTypes.Select(t => new { id = t.Id, name = t.Name, untranslatedName = $"[System] {t.Name}" })));
        e.MapGet("/rest/servicedeskapi/servicedesk", () => Results.Json(Page(desks.Select(d => new JsonObject
        {
            ["id"] = d.Id, ["projectId"] = d.ProjectId, ["projectName"] = d.Name, ["projectKey"] = d.Key,
            ["_links"] = new JsonObject { ["self"] = $"{BaseAddress}rest/servicedeskapi/servicedesk/{d.Id}" }
        }))));
        e.MapGet("/rest/servicedeskapi/servicedesk/{deskId}/requesttype", (string deskId) =>
            desks.SingleOrDefault(d => d.Id == deskId) is { } desk
                ? Results.Json(Page(RequestTypes.Select((t, i) => new JsonObject
                {
                    ["id"] = RequestTypeId(desk, i), ["name"] = t.Name, ["issueTypeId"] = t.IssueTypeId, ["serviceDeskId"] = desk.Id
                })))
                : Error(404, $"The service desk {deskId} does not exist."));
        e.MapPost("/rest/servicedeskapi/request", async (HttpRequest request) =>
        {
            var body = (await JsonNode.ParseAsync(request.Body))!.AsObject();
            var desk = desks.SingleOrDefault(d => d.Id == (string?)body["serviceDeskId"]);
            if (desk == null)
                return Error(400, $"The service desk {body["serviceDeskId"]} does not exist.");
            var requestTypeId = (string?)body["requestTypeId"];
            if (!RequestTypes.Select((_, i) => RequestTypeId(desk, i)).Contains(requestTypeId))
                return Error(400, $"The request type {requestTypeId} does not belong to service desk {desk.Id}.");
            var fields = body["requestFieldValues"]?.DeepClone() as JsonObject ?? new JsonObject();
            if (string.IsNullOrWhiteSpace((string?)fields["summary"]))
                return Error(400, "Summary is required.");
            lock (requests)
            {
                var number = requests.Count(r => r.Desk == desk) + 1;
                var created = new CustomerRequest($"{20000 + requests.Count}", $"{desk.Key}-{number}", desk, requestTypeId!, fields);
                requests.Add(created);
                return Results.Json(Json(created), statusCode: 201);
            }
        });
        e.MapGet("/rest/servicedeskapi/request", (string? searchTerm, string? requestStatus) =>
        {
            lock (requests)
                return Results.Json(Page(requests
                    .Where(r => searchTerm == null || ((string?)r.Fields["summary"] ?? "").Contains(searchTerm, StringComparison.OrdinalIgnoreCase))
                    .Where(r => requestStatus switch
                    {
                        "OPEN_REQUESTS" => r.StatusCategory != DoneCategory,
                        "CLOSED_REQUESTS" => r.StatusCategory == DoneCategory,
                        _ => true
                    })
                    .Select(Json)));
        });
        e.MapGet("/rest/servicedeskapi/request/{issueIdOrKey}", (string issueIdOrKey) =>
            With(issueIdOrKey, r => Results.Json(Json(r))));
        e.MapGet("/rest/servicedeskapi/request/{issueIdOrKey}/comment", (string issueIdOrKey) =>
            With(issueIdOrKey, r => Results.Json(Page(r.Comments.Select(c => c.DeepClone())))));
        e.MapPost("/rest/servicedeskapi/request/{issueIdOrKey}/comment", async (string issueIdOrKey, HttpRequest request) =>
        {
            var body = (await JsonNode.ParseAsync(request.Body))!.AsObject();
            return With(issueIdOrKey, r =>
            {
                var comment = new JsonObject { ["id"] = $"{r.IssueId}-{r.Comments.Count + 1}", ["body"] = (string?)body["body"], ["public"] = (bool?)body["public"] ?? true };
                r.Comments.Add(comment);
                return Results.Json(comment, statusCode: 201);
            });
        });
    }

    bool SignedIn(HttpRequest request)
    {
        if (!AuthenticationHeaderValue.TryParse(request.Headers.Authorization, out var header) || header.Scheme != "Basic" || header.Parameter == null)
            return false;
        string credentials;
        try
        {
            credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter));
        }
        catch (FormatException)
        {
            return false;
        }
        var separator = credentials.IndexOf(':');
        return separator > 0 && tokens.TryGetValue(credentials[..separator], out var token) && token == credentials[(separator + 1)..];
    }

    IResult With(string issueIdOrKey, Func<CustomerRequest, IResult> handle)
    {
        lock (requests)
            return requests.SingleOrDefault(r => r.IssueId == issueIdOrKey || r.IssueKey.Equals(issueIdOrKey, StringComparison.OrdinalIgnoreCase)) is { } found
                ? handle(found)
                : Error(404, $"The request {issueIdOrKey} does not exist.");
    }

    static string RequestTypeId(Desk desk, int index) => $"{int.Parse(desk.Id) * 10 + index + 1}";

    JsonObject Json(CustomerRequest r) => new()
    {
        ["issueId"] = r.IssueId,
        ["issueKey"] = r.IssueKey,
        ["requestTypeId"] = r.RequestTypeId,
        ["serviceDeskId"] = r.Desk.Id,
        ["currentStatus"] = new JsonObject { ["status"] = r.Status, ["statusCategory"] = r.StatusCategory },
        ["requestFieldValues"] = new JsonArray(r.Fields.Select(f => (JsonNode)new JsonObject
        {
            ["fieldId"] = f.Key,
            ["label"] = f.Key switch { "summary" => "Summary", "description" => "Description", _ => f.Key },
            ["value"] = f.Value?.DeepClone()
        }).ToArray()),
        ["_links"] = new JsonObject
        {
            ["self"] = $"{BaseAddress}rest/servicedeskapi/request/{r.IssueId}",
            ["web"] = $"{BaseAddress}servicedesk/customer/portal/{r.Desk.Id}/{r.IssueKey}"
        }
    };

    static JsonObject Page(IEnumerable<JsonNode> values)
    {
        var array = new JsonArray(values.ToArray());
        // The whole list always comes back as one last page with limit 50, and any start or limit
        // in the query is ignored. The real service pages its results and sets isLastPage to false
        // while more remain.
        return new JsonObject { ["size"] = array.Count, ["start"] = 0, ["limit"] = 50, ["isLastPage"] = true, ["values"] = array };
    }

    static IResult Error(int statusCode, string message) =>
        Results.Json(new { errorMessage = message }, statusCode: statusCode);
}
