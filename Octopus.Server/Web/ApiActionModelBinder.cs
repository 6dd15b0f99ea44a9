/*
 * Builds the model with its parameterless constructor, then fills it from either the form or the
 * body, and never from both.
 */
using System.Text.Json;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;

namespace Octopus.Server.Web;

/// <summary>
/// A form body fills the model's properties by name; any other body is read as JSON; no body
/// gives an empty model.
/// </summary>
class ApiActionModelBinder : IApiActionModelBinder
{
    static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

    public async Task<TModel> BindAsync<TModel>(HttpContext context) where TModel : new()
    {
        var model = new TModel();
        if (context.Request.HasFormContentType)
        {
            var form = await context.Request.ReadFormAsync(context.RequestAborted);
            // Only writable string properties are filled, so form fields for properties of other
            // types are ignored and those properties keep their defaults.
            foreach (var property in typeof(TModel).GetProperties().Where(p => p.CanWrite && p.PropertyType == typeof(string)))
                if (form.TryGetValue(property.Name, out var value))
                    property.SetValue(model, value.ToString());
            return model;
        }

        // A null length, as with a chunked body, does not return here, so the body is still read.
        if (context.Request.ContentLength == 0)
            return model;
        using var reader = new StreamReader(context.Request.Body);
        var body = await reader.ReadToEndAsync(context.RequestAborted);
        // A JSON body of null falls back to the empty model, while malformed JSON throws out of
        // the binder.
        return string.IsNullOrWhiteSpace(body) ? model : JsonSerializer.Deserialize<TModel>(body, Options) ?? model;
    }
}
