// Local replacement for GitHub's REST API (an outside server, not rebuilt): serves, on 127.0.0.1, the
// repository, reference, contents, blob, tree, commit and compare calls that the GitHub repository
// of part 019 makes. Each repository "{owner}/{name}" is a bare git repository at
// {root}/{owner}/{name}.git, read and written through LibGit2Sharp. Tokens are not checked.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using LibGit2Sharp;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;

namespace LocalGitHubApi;

public class LocalGitHubApiServer : IAsyncDisposable
{
    static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
    readonly WebApplication app;
    readonly string root;
    readonly object gate = new();

    LocalGitHubApiServer(string root, string url)
    {
        this.root = root;
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        app = builder.Build();
        app.Use(async (context, next) =>
        {
            try
            {
                await next(context);
            }
            catch (Exception ex) when (ex is LibGit2SharpException or ArgumentException or InvalidOperationException)
            {
                await Error(422, ex.Message).ExecuteAsync(context);
            }
        });
        Map(app);
    }

    /// <summary>The address the server listens on, e.g. http://127.0.0.1:5123/.</summary>
    public Uri BaseAddress => new(app.Urls.First().TrimEnd('/') + "/");

    /// <summary>Starts serving the repositories under <paramref name="root" />; port 0 picks a free port.</summary>
    public static async Task<LocalGitHubApiServer> Start(string root, string url = "http://127.0.0.1:0")
    {
        var server = new LocalGitHubApiServer(root, url);
        await server.app.StartAsync();
        return server;
    }

    public async ValueTask DisposeAsync() => await app.DisposeAsync();

    void Map(IEndpointRouteBuilder e)
    {
        const string repo = "/repos/{owner}/{name}";
        e.MapGet(repo, (string owner, string name) => With(owner, name, r =>
        {
            var head = r.Refs.Head?.TargetIdentifier ?? "refs/heads/main";
            return Ok(new { name, full_name = $"{owner}/{name}", default_branch = head.Replace("refs/heads/", "") });
        }));
        e.MapGet(repo + "/git/refs/{**reference}", (string owner, string name, string reference) => With(owner, name, r =>
            r.Refs["refs/" + reference] is { } found ? Ok(ReferenceJson(r, found)) : NotFound()));
        e.MapPost(repo + "/git/refs", async (string owner, string name, HttpRequest request) => With(owner, name, await Body(request), (r, body) =>
        {
            var refName = (string)body["ref"]!;
            if (r.Refs[refName] != null) return Error(422, "Reference already exists");
            if (r.Lookup<Commit>((string)body["sha"]!) is not { } commit) return Error(422, "Object does not exist");
            return Results.Json(ReferenceJson(r, r.Refs.Add(refName, commit.Id)), Json, statusCode: 201);
        }));
        e.MapMethods(repo + "/git/refs/{**reference}", ["PATCH"], async (string owner, string name, string reference, HttpRequest request) => With(owner, name, await Body(request), (r, body) =>
        {
            if (r.Refs["refs/" + reference] is not { } existing) return Error(422, "Reference does not exist");
            if (r.Lookup<Commit>((string)body["sha"]!) is not { } commit) return Error(422, "Object does not exist");
            var force = (bool?)body["force"] ?? false;
            if (!force && !IsAncestor(r, r.Lookup<Commit>(existing.TargetIdentifier), commit))
                return Error(422, "Update is not a fast forward");
            return Ok(ReferenceJson(r, r.Refs.UpdateTarget(existing, commit.Id)));
        }));
        e.MapGet(repo + "/contents/{**path}", (string owner, string name, string? path, string? @ref) => With(owner, name, r =>
        {
            var commit = Resolve(r, @ref ?? r.Refs.Head?.TargetIdentifier ?? "");
            if (commit == null) return NotFound();
            path = (path ?? "").Trim('/');
            if (path == "") return Ok(commit.Tree.Select(ContentJson).ToArray());
            return commit[path] switch
            {
                { Target: Tree tree } => Ok(tree.Select(ContentJson).ToArray()),
                { Target: Blob blob } entry => Ok(new Dictionary<string, object?>(ContentJson(entry))
                {
                    ["encoding"] = "base64", ["content"] = Base64(blob)
                }),
                _ => NotFound()
            };
        }));
        e.MapPut(repo + "/contents/{**path}", async (string owner, string name, string path, HttpRequest request) => With(owner, name, await Body(request), (r, body) =>
            ChangeFile(r, path, body, Convert.FromBase64String((string)body["content"]!))));
        e.MapDelete(repo + "/contents/{**path}", async (string owner, string name, string path, HttpRequest request) =>
            With(owner, name, await Body(request), (r, body) => ChangeFile(r, path, body, null)));
        e.MapGet(repo + "/git/blobs/{sha}", (string owner, string name, string sha) => With(owner, name, r =>
            r.Lookup<Blob>(sha) is { } blob ? Ok(new { sha = blob.Sha, size = blob.Size, encoding = "base64", content = Base64(blob) }) : NotFound()));
        e.MapGet(repo + "/git/commits/{sha}", (string owner, string name, string sha) => With(owner, name, r =>
            r.Lookup<Commit>(sha) is { } commit ? Ok(CommitJson(commit)) : NotFound()));
        e.MapPost(repo + "/git/trees", async (string owner, string name, HttpRequest request) => With(owner, name, await Body(request), (r, body) =>
        {
            var baseTree = (string?)body["base_tree"] is { } b ? r.Lookup<Commit>(b)?.Tree ?? r.Lookup<Tree>(b) : null;
            var definition = baseTree != null ? TreeDefinition.From(baseTree) : new TreeDefinition();
            foreach (var item in body["tree"]!.AsArray().Select(i => i!.AsObject()))
            {
                var itemPath = (string)item["path"]!;
                // Every path gets mode 100644 whatever the item's mode and type say. GitHub writes
                // each entry with the mode given in the request, such as executable files or
                // symlinks.
                if ((string?)item["content"] is { } content)
                    definition.Add(itemPath, r.ObjectDatabase.CreateBlob(new MemoryStream(Encoding.UTF8.GetBytes(content))), Mode.NonExecutableFile);
                else if ((string?)item["sha"] is { } sha)
                    definition.Add(itemPath, new ObjectId(sha), Mode.NonExecutableFile);
                else
                    definition.Remove(itemPath); // no sha and no content: the path is deleted
            }

            var tree = r.ObjectDatabase.CreateTree(definition);
            return Results.Json(new { sha = tree.Sha, truncated = false, tree = tree.Select(t => new { path = t.Path, sha = t.Target.Sha, type = t.TargetType.ToString().ToLowerInvariant() }).ToArray() }, Json, statusCode: 201);
        }));
        e.MapPost(repo + "/git/commits", async (string owner, string name, HttpRequest request) => With(owner, name, await Body(request), (r, body) =>
        {
            var tree = r.Lookup<Tree>((string)body["tree"]!);
            var parents = body["parents"]!.AsArray().Select(p => r.Lookup<Commit>((string)p!)).ToArray();
            if (tree == null || parents.Any(p => p == null)) return Error(422, "Tree or parent does not exist");
            var committer = Signature(body["committer"]);
            var author = body["author"] != null ? Signature(body["author"]) : committer;
            var commit = r.ObjectDatabase.CreateCommit(author, committer, (string)body["message"]!, tree, parents, false);
            return Results.Json(CommitJson(commit), Json, statusCode: 201);
        }));
        e.MapGet(repo + "/compare/{**basehead}", (string owner, string name, string basehead) => With(owner, name, r =>
        {
            var parts = Uri.UnescapeDataString(basehead).Split("...");
            var (from, to) = (Resolve(r, parts[0]), Resolve(r, parts.ElementAtOrDefault(1) ?? ""));
            if (from == null || to == null) return NotFound();
            var mergeBase = r.ObjectDatabase.FindMergeBase(from, to);
            var status = from.Id == to.Id ? "identical"
                : mergeBase?.Id == from.Id ? "ahead"
                : mergeBase?.Id == to.Id ? "behind"
                : "diverged";
            // The two trees are diffed directly, and a deleted file gets the status "deleted".
            // GitHub's three-dot compare diffs from the merge base to the head, and it calls a
            // deleted file "removed".
            var files = r.Diff.Compare<TreeChanges>(from.Tree, to.Tree)
                .Select(c => new { filename = c.Path, status = c.Status.ToString().ToLowerInvariant() }).ToArray();
            // Only status and files are returned. GitHub's compare answer also carries ahead_by,
            // behind_by and the list of commits.
            return Ok(new { status, files });
        }));
    }

    IResult With(string owner, string name, JsonObject body, Func<Repository, JsonObject, IResult> handle) =>
        With(owner, name, r => handle(r, body));

    /// <summary>Octokit sends its JSON bodies without a JSON content type, so they are read here.</summary>
    static async Task<JsonObject> Body(HttpRequest request) => (await JsonNode.ParseAsync(request.Body))!.AsObject();

    IResult With(string owner, string name, Func<Repository, IResult> handle)
    {
        var path = Path.Combine(root, owner, name + ".git");
        if (!Directory.Exists(path)) return NotFound();
        lock (gate)
        {
            using var repository = new Repository(path);
            return handle(repository);
        }
    }

    /// <summary>
    /// Writes (content given) or deletes (content null) one file on a branch as a new commit. The
    /// sha of the existing blob must be given to change or delete a file, as GitHub asks.
    /// </summary>
    static IResult ChangeFile(Repository r, string path, JsonObject body, byte[]? content)
    {
        var branch = (string?)body["branch"] ?? r.Refs.Head!.TargetIdentifier;
        if (!branch.StartsWith("refs/")) branch = "refs/heads/" + branch;
        var tip = r.Refs[branch] is { } existing ? r.Lookup<Commit>(existing.TargetIdentifier) : null;
        if (tip == null && r.Refs.Any()) return Error(404, $"Branch {branch} not found");
        var current = tip?[path]?.Target as Blob;
        var sha = (string?)body["sha"];
        if (current != null && sha != current.Sha) return Error(409, $"{path} does not match {sha}");
        if (current == null && (content == null || sha != null)) return Error(404, $"{path} not found");

        var definition = tip != null ? TreeDefinition.From(tip.Tree) : new TreeDefinition();
        Blob? blob = null;
        if (content != null) definition.Add(path, blob = r.ObjectDatabase.CreateBlob(new MemoryStream(content)), Mode.NonExecutableFile);
        else definition.Remove(path);
        var committer = Signature(body["committer"]);
        // The request's author field is ignored, and the committer is used as both author and
        // committer. GitHub's contents API records a given author separately.
        var commit = r.ObjectDatabase.CreateCommit(committer, committer, (string)body["message"]!, r.ObjectDatabase.CreateTree(definition),
            tip != null ? [tip] : [], false);
        r.Refs.Add(branch, commit.Id, allowOverwrite: true);
        var file = blob == null ? null : new { name = Path.GetFileName(path), path, sha = blob.Sha, size = blob.Size, type = "file" };
        return Results.Json(new { content = file, commit = CommitJson(commit) }, Json, statusCode: content != null && current == null ? 201 : 200);
    }

    static Commit? Resolve(Repository r, string name)
    {
        if (ObjectId.TryParse(name, out var id)) return r.Lookup<Commit>(id);
        foreach (var candidate in name.StartsWith("refs/") ? [name] : new[] { "refs/heads/" + name, "refs/tags/" + name })
        {
            if (r.Refs[candidate] is { } reference)
                return reference.ResolveToDirectReference()?.Target.Peel<Commit>();
        }

        return null;
    }

    static bool IsAncestor(Repository r, Commit? ancestor, Commit commit) =>
        ancestor == null || r.ObjectDatabase.FindMergeBase(ancestor, commit)?.Id == ancestor.Id;

    static Signature Signature(JsonNode? person) => person == null
        ? new Signature("GitHub", "noreply@github.invalid", DateTimeOffset.UtcNow)
        : new Signature((string)person["name"]!, (string)person["email"]!, (DateTimeOffset?)person["date"] ?? DateTimeOffset.UtcNow);

    static object ReferenceJson(Repository r, Reference reference)
    {
        var target = reference.ResolveToDirectReference().Target;
        return new { @ref = reference.CanonicalName, @object = new { sha = target.Sha, type = target is TagAnnotation ? "tag" : "commit" } };
    }

    /// <summary>
    /// For files, download_url is the placeholder about:blank. GitHub gives a raw download address
    /// that can be fetched for the file's content.
    /// </summary>
    static Dictionary<string, object?> ContentJson(TreeEntry entry) => new()
    {
        ["name"] = entry.Name,
        ["path"] = entry.Path.Replace('\\', '/'),
        ["sha"] = entry.Target.Sha,
        ["size"] = (entry.Target as Blob)?.Size ?? 0,
        ["type"] = entry.TargetType == TreeEntryTargetType.Tree ? "dir" : "file",
        // GitHub gives no download address for a submodule, which the callers tell files by.
        ["download_url"] = entry.TargetType == TreeEntryTargetType.Blob ? "about:blank" : null
    };

    static object CommitJson(Commit commit) => new
    {
        sha = commit.Sha,
        message = commit.Message,
        tree = new { sha = commit.Tree.Sha },
        parents = commit.Parents.Select(p => new { sha = p.Sha }).ToArray(),
        author = new { name = commit.Author.Name, email = commit.Author.Email, date = commit.Author.When },
        committer = new { name = commit.Committer.Name, email = commit.Committer.Email, date = commit.Committer.When }
    };

    static string Base64(Blob blob)
    {
        using var stream = blob.GetContentStream();
        using var memory = new MemoryStream();
        stream.CopyTo(memory);
        return Convert.ToBase64String(memory.ToArray());
    }

    static IResult Ok(object value) => Results.Json(value, Json);

    static IResult NotFound() => Error(404, "Not Found");

    static IResult Error(int status, string message) => Results.Json(new { message }, Json, statusCode: status);
}
