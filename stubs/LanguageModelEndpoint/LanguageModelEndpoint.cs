// Plain stand-in for the language-model endpoint that the recovery agent calls (the AI proxy, or
// Azure OpenAI directly): it is not a model. It answers the streamed chat-completions and
// responses calls on 127.0.0.1. Where a request offers tools and holds no tool result yet, it
// calls the first tool, filling each required argument with an id named in the conversation
// ("ServerTasks-1" for serverTaskId; one never named is left out); otherwise it answers with text
// quoting the last tool result.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace LanguageModelEndpoint;

public sealed class LanguageModelEndpoint : IAsyncDisposable
{
    readonly WebApplication app;

    LanguageModelEndpoint(WebApplication app)
    {
        this.app = app;
    }

    public string Url => app.Urls.First();

    /// <summary>The bodies of the requests received, in order.</summary>
    public List<JsonObject> Requests { get; } = [];

    public static async Task<LanguageModelEndpoint> Start()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var endpoint = new LanguageModelEndpoint(builder.Build());
        endpoint.app.MapPost("{**path}", endpoint.Answer);
        await endpoint.app.StartAsync();
        return endpoint;
    }

    /// <summary>
    /// The answer is always sent as a server-sent event stream, even when the request doesn't ask
    /// for streaming. The real chat-completions and responses calls send a single JSON body in that
    /// case.
    /// </summary>
    async Task Answer(HttpContext context, string path)
    {
        var request = (JsonObject)(await JsonNode.ParseAsync(context.Request.Body))!;
        lock (Requests) Requests.Add(request);
        var responsesApi = path.EndsWith("responses", StringComparison.Ordinal);
        var (transcript, toolResult) = responsesApi ? ReadResponsesInput(request) : ReadChatMessages(request);
        var tool = toolResult is null ? FirstTool(request, responsesApi) : null;

        context.Response.ContentType = "text/event-stream";
        var events = responsesApi ? new ResponsesStream(request) : (IStream)new ChatCompletionsStream(request);
        var lines = tool is null
            ? events.Text($"The task failed. The last tool result was: {toolResult}")
            : events.ToolCall(tool.Value.Name, Arguments(tool.Value.Parameters, transcript));
        foreach (var line in lines)
            await context.Response.WriteAsync(line + "\n\n");
    }

    static (string Transcript, string? ToolResult) ReadChatMessages(JsonObject request)
    {
        var messages = request["messages"]!.AsArray();
        var toolResults = messages.Where(m => (string?)m!["role"] == "tool").Select(m => ContentText(m!["content"])).ToList();
        return (string.Join("\n", messages.Select(m => ContentText(m!["content"]))), toolResults.LastOrDefault());
    }

    static (string Transcript, string? ToolResult) ReadResponsesInput(JsonObject request)
    {
        var input = request["input"] as JsonArray ?? [];
        var toolResults = input.Where(i => (string?)i!["type"] == "function_call_output").Select(i => (string?)i!["output"] ?? "").ToList();
        var texts = input.Select(i => ContentText(i!["content"])).Append((string?)request["instructions"] ?? "");
        return (string.Join("\n", texts), toolResults.LastOrDefault());
    }

    static string ContentText(JsonNode? content) => content switch
    {
        JsonValue value => value.ToString(),
        JsonArray parts => string.Join("\n", parts.Select(p => (string?)p!["text"] ?? "")),
        _ => ""
    };

    static (string Name, JsonObject? Parameters)? FirstTool(JsonObject request, bool responsesApi)
    {
        if (request["tools"] is not JsonArray { Count: > 0 } tools)
            return null;
        var tool = responsesApi ? tools[0]! : tools[0]!["function"]!;
        return ((string)tool["name"]!, tool["parameters"] as JsonObject);
    }

    static string Arguments(JsonObject? parameters, string transcript)
    {
        var arguments = new JsonObject();
        foreach (var name in (parameters?["required"] as JsonArray ?? []).Select(n => (string)n!))
        {
            var prefix = Regex.Replace(name, "Id$", "", RegexOptions.IgnoreCase);
            var named = Regex.Match(transcript, $@"\b{Regex.Escape(prefix)}s?-\d+\b", RegexOptions.IgnoreCase);
            if (named.Success)
                arguments[name] = named.Value;
        }
        return arguments.ToJsonString();
    }

    public async ValueTask DisposeAsync() => await app.DisposeAsync();

    interface IStream
    {
        IEnumerable<string> Text(string text);
        IEnumerable<string> ToolCall(string name, string arguments);
    }

    sealed class ChatCompletionsStream(JsonObject request) : IStream
    {
        readonly string model = (string?)request["model"] ?? "model";

        string Chunk(object delta, string? finishReason) => "data: " + JsonSerializer.Serialize(new
        {
            id = "chatcmpl-1", @object = "chat.completion.chunk", created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), model,
            choices = new[] { new { index = 0, delta, finish_reason = finishReason } }
        });

        IEnumerable<string> End(string finishReason, object delta)
        {
            yield return Chunk(delta, finishReason);
            // This usage chunk is always sent, and its token counts are fixed. The real
            // chat-completions stream sends usage only when stream_options asks for it, and its
            // counts reflect the actual tokens.
            yield return "data: " + JsonSerializer.Serialize(new
            {
                id = "chatcmpl-1", @object = "chat.completion.chunk", created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), model,
                choices = Array.Empty<object>(),
                usage = new { prompt_tokens = 100, completion_tokens = 20, total_tokens = 120 }
            });
            yield return "data: [DONE]";
        }

        public IEnumerable<string> Text(string text)
        {
            foreach (var word in Regex.Split(text, @"(?<= )"))
                yield return Chunk(new { role = "assistant", content = word }, null);
            foreach (var line in End("stop", new { }))
                yield return line;
        }

        public IEnumerable<string> ToolCall(string name, string arguments)
            => End("tool_calls", new
            {
                role = "assistant",
                tool_calls = new[] { new { index = 0, id = "call_1", type = "function", function = new { name, arguments } } }
            });
    }

    sealed class ResponsesStream(JsonObject request) : IStream
    {
        readonly string model = (string?)request["model"] ?? "model";
        int sequence;

        string Event(string type, object body)
        {
            var node = JsonSerializer.SerializeToNode(body)!.AsObject();
            node["type"] = type;
            node["sequence_number"] = sequence++;
            return $"event: {type}\ndata: {node.ToJsonString()}";
        }

        object Response(string status, object[] output) => new
        {
            id = "resp_1", @object = "response", created_at = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), status, model, output,
            parallel_tool_calls = true, tool_choice = "auto", tools = Array.Empty<object>(),
            usage = status == "completed" ? new { input_tokens = 100, output_tokens = 20, total_tokens = 120 } : null
        };

        IEnumerable<string> Stream(object item, object doneItem, IEnumerable<string> deltas)
        {
            // The events are cut down to created, item added, deltas, item done and completed. The
            // real Responses stream also sends others, such as response.in_progress,
            // response.content_part.added and response.output_text.done.
            yield return Event("response.created", new { response = Response("in_progress", []) });
            yield return Event("response.output_item.added", new { output_index = 0, item });
            foreach (var delta in deltas)
                yield return delta;
            yield return Event("response.output_item.done", new { output_index = 0, item = doneItem });
            yield return Event("response.completed", new { response = Response("completed", [doneItem]) });
        }

        public IEnumerable<string> Text(string text)
        {
            var part = new { type = "output_text", text, annotations = Array.Empty<object>() };
            return Stream(
                new { type = "message", id = "msg_1", status = "in_progress", role = "assistant", content = Array.Empty<object>() },
                new { type = "message", id = "msg_1", status = "completed", role = "assistant", content = new[] { part } },
                Regex.Split(text, @"(?<= )").Select(word => Event("response.output_text.delta",
                    new { item_id = "msg_1", output_index = 0, content_index = 0, delta = word })));
        }

        public IEnumerable<string> ToolCall(string name, string arguments)
            => Stream(
                new { type = "function_call", id = "fc_1", call_id = "call_1", name, arguments = "", status = "in_progress" },
                new { type = "function_call", id = "fc_1", call_id = "call_1", name, arguments, status = "completed" },
                [Event("response.function_call_arguments.delta", new { item_id = "fc_1", output_index = 0, delta = arguments })]);
    }
}
