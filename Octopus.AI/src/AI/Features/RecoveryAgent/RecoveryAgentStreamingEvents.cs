/*
 * Defines the event types a recovery agent stream produces, plus a Newtonsoft.Json converter. The
 * converter writes each event as a flat JSON object tagged by a "type" string and reads it back
 * into the matching subclass. Reading loads the whole object first, so the tag may appear anywhere
 * among its properties. The converter handles only the six concrete events below; a new subclass
 * needs a case in both ReadJson and WriteJson, or both throw JsonSerializationException.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.AI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Octopus.AI.Features.RecoveryAgent;

/// <summary>
/// Attached to the base type so that, for example, a list of RecoveryAgentStreamEvent is read back
/// into the right subclasses by way of the type tag.
/// </summary>
[JsonConverter(typeof(RecoveryAgentStreamEventConverter))]
public abstract class RecoveryAgentStreamEvent { }

/// <summary>
/// Streamed text tokens from the AI model's response.
/// </summary>
public class TextChunkEvent : RecoveryAgentStreamEvent
{
    public required string Content { get; init; }
}

/// <summary>
/// A call the model made to a tool, with its plugin, function and arguments.
/// </summary>
public class ToolCallEvent : RecoveryAgentStreamEvent
{
    public required string Id { get; init; }
    public required string PluginName { get; init; }
    public required string FunctionName { get; init; }
    public required Dictionary<string, object> Arguments { get; init; }
}

/// <summary>
/// The result of a tool call, keyed by the tool call ID.
/// </summary>
public class ToolResponseEvent : RecoveryAgentStreamEvent
{
    public required string ToolCallId { get; init; }
    public required string Response { get; init; }
}

/// <summary>
/// Only TraceId and SpanId go through the converter; the optional IDs, names, TokenUsage and Done
/// are neither written nor read, so after a JSON round trip they are null or false.
/// </summary>
public class MetadataEvent : RecoveryAgentStreamEvent
{
    public required string TraceId { get; init; }
    public required string SpanId { get; init; }
    public string? SpaceId { get; init; }
    public string? ProjectId { get; init; }
    public string? ResourceId { get; init; }
    public string? ResourceName { get; init; }
    public string? ToolName { get; init; }
    /// <summary>
    /// TokenUsage and Done have setters rather than init, so they can be filled in after the event
    /// is created.
    /// </summary>
    public UsageDetails? TokenUsage { get; set; }
    public bool Done { get; set; }
}

public class ErrorEvent : RecoveryAgentStreamEvent
{
    public required string Message { get; init; }
    public int? StatusCode { get; init; }
    public bool IsRateLimitError { get; init; }
}

/// <summary>
/// The full assembled assistant message.
/// </summary>
public class CompleteMessageEvent : RecoveryAgentStreamEvent
{
    public required string Role { get; init; }
    public required string Content { get; init; }
    /// <summary>
    /// As with MetadataEvent, the converter ignores TokenUsage, so it is null on any event read
    /// back from JSON.
    /// </summary>
    public UsageDetails? TokenUsage { get; init; }
}

/// <summary>
/// Hand-written JSON converter for the event hierarchy.
/// Uses JObject to read the "type" discriminator once and builds the matching event.
/// </summary>
public class RecoveryAgentStreamEventConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) =>
        typeof(RecoveryAgentStreamEvent).IsAssignableFrom(objectType);

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // A JSON null reads as a null event rather than an error.
        if (reader.TokenType == JsonToken.Null)
            return null;

        var jsonObject = JObject.Load(reader);

        // Throws only when the property is absent; a present non-string token, such as a number or
        // object, is accepted as its text form.
        string GetRequiredString(string propertyName, string eventType)
        {
            var value = jsonObject[propertyName]?.ToString();
            if (value is null)
            {
                throw new JsonSerializationException(
                    $"Required property '{propertyName}' is missing from {eventType}");
            }

            return value;
        }

        var type = jsonObject["type"]?.ToString();

        // Maps each tag to its subclass; a missing or unrecognised tag falls to the last arm and
        // throws. For toolCall, an absent or null arguments property becomes an empty dictionary,
        // and nested argument values come back as JSON tokens rather than their original types.
        // For error, an absent isRateLimitError means false and an absent statusCode leaves
        // StatusCode null.
        return type switch
        {
            "text" => new TextChunkEvent
            {
                Content = GetRequiredString("content", nameof(TextChunkEvent))
            },
            "toolCall" => new ToolCallEvent
            {
                Id = GetRequiredString("id", nameof(ToolCallEvent)),
                PluginName = GetRequiredString("pluginName", nameof(ToolCallEvent)),
                FunctionName = GetRequiredString("functionName", nameof(ToolCallEvent)),
                Arguments = jsonObject["arguments"] is { } argsValue
                    ? argsValue.ToObject<Dictionary<string, object>>(serializer) ?? new Dictionary<string, object>()
                    : new Dictionary<string, object>()
            },
            "toolResponse" => new ToolResponseEvent
            {
                ToolCallId = GetRequiredString("toolCallId", nameof(ToolResponseEvent)),
                Response = GetRequiredString("response", nameof(ToolResponseEvent))
            },
            "metadata" => new MetadataEvent
            {
                TraceId = GetRequiredString("traceId", nameof(MetadataEvent)),
                SpanId = GetRequiredString("spanId", nameof(MetadataEvent))
            },
            "error" => new ErrorEvent
            {
                Message = GetRequiredString("message", nameof(ErrorEvent)),
                StatusCode = jsonObject["statusCode"]?.ToObject<int?>(serializer),
                IsRateLimitError = jsonObject["isRateLimitError"]?.ToObject<bool>(serializer) ?? false
            },
            "completeMessage" => new CompleteMessageEvent
            {
                Role = GetRequiredString("role", nameof(CompleteMessageEvent)),
                Content = GetRequiredString("content", nameof(CompleteMessageEvent))
            },
            _ => throw new JsonSerializationException($"Unknown RecoveryAgentStreamEvent type: {type}")
        };
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value is null)
        {
            writer.WriteNull();
            return;
        }

        // Each case writes the "type" tag and then that event's fields into this one object, which
        // is closed after the switch.
        writer.WriteStartObject();

        switch (value)
        {
            case TextChunkEvent chunk:
                writer.WritePropertyName("type");
                writer.WriteValue("text");
                writer.WritePropertyName("content");
                writer.WriteValue(chunk.Content);
                break;

            case ToolCallEvent call:
                writer.WritePropertyName("type");
                writer.WriteValue("toolCall");
                writer.WritePropertyName("id");
                writer.WriteValue(call.Id);
                writer.WritePropertyName("pluginName");
                writer.WriteValue(call.PluginName);
                writer.WritePropertyName("functionName");
                writer.WriteValue(call.FunctionName);
                writer.WritePropertyName("arguments");
                // Arguments go through the serializer, so its settings and converters apply to
                // each nested value, unlike the plain WriteValue calls.
                serializer.Serialize(writer, call.Arguments);
                break;

            case ToolResponseEvent response:
                writer.WritePropertyName("type");
                writer.WriteValue("toolResponse");
                writer.WritePropertyName("toolCallId");
                writer.WriteValue(response.ToolCallId);
                writer.WritePropertyName("response");
                writer.WriteValue(response.Response);
                break;

            case MetadataEvent metadata:
                writer.WritePropertyName("type");
                writer.WriteValue("metadata");
                writer.WritePropertyName("traceId");
                writer.WriteValue(metadata.TraceId);
                writer.WritePropertyName("spanId");
                writer.WriteValue(metadata.SpanId);
                break;

            case ErrorEvent error:
                writer.WritePropertyName("type");
                writer.WriteValue("error");
                writer.WritePropertyName("message");
                writer.WriteValue(error.Message);
                // statusCode is written only when set and isRateLimitError only when true;
                // ReadJson treats both absences as null and false, so the round trip keeps the
                // values.
                if (error.StatusCode.HasValue)
                {
                    writer.WritePropertyName("statusCode");
                    writer.WriteValue(error.StatusCode);
                }

                if (error.IsRateLimitError)
                {
                    writer.WritePropertyName("isRateLimitError");
                    writer.WriteValue(true);
                }
                break;

            case CompleteMessageEvent complete:
                writer.WritePropertyName("type");
                writer.WriteValue("completeMessage");
                writer.WritePropertyName("role");
                writer.WriteValue(complete.Role);
                writer.WritePropertyName("content");
                writer.WriteValue(complete.Content);
                break;

            default:
                throw new JsonSerializationException($"Unknown RecoveryAgentStreamEvent type: {value.GetType().Name}");
        }

        writer.WriteEndObject();
    }
}
