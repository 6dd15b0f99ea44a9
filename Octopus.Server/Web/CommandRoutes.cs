using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Octopus.Core.Model.Exceptions;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Base.HttpRoutes;
using HttpMethod = Octopus.Server.MessageContracts.Base.HttpRoutes.HttpMethod;
using Octopus.TinyTypes.Json;

namespace Octopus.Server.Web;

/// <summary>
/// Serves the routes that bind a URL to a mediator command (<see cref="IHttpCommandRouteFor{TCommand,TResponse}"/>):
/// the body is read as the command, each route value fills the command's properties of that name
/// (the space's id also fills SpaceIdOrName), the command's [Required] properties are checked, and
/// the mediator's response is written back.
/// </summary>
static class CommandRoutes
{
    static readonly JsonSerializerSettings Json = new()
    {
        ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
        ContractResolver = new GetOnlyPropertiesResolver(),
        Converters = { new TinyTypeJsonConverter() }
    };

    static readonly MethodInfo Do = typeof(IMediator).GetMethod(nameof(IMediator.Do))!;

    public static void Map(WebApplication app, params Assembly[] assemblies)
    {
        foreach (var routeType in assemblies.SelectMany(a => a.GetTypes()).Where(t => t is { IsClass: true, IsAbstract: false }))
        {
            var binding = routeType.GetInterfaces().SingleOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHttpCommandRouteFor<,>));
            if (binding == null)
                continue;

            var template = (string)routeType.GetFields(BindingFlags.Public | BindingFlags.Static).Single(f => f.IsDefined(typeof(HttpRouteTemplateAttribute))).GetValue(null)!;
            var method = (HttpMethod)binding.GetProperty(nameof(IHttpCommandRouteFor<object, object>.HttpMethod))!.GetValue(Activator.CreateInstance(routeType))!;
            var commandType = binding.GetGenericArguments()[0];
            var send = Do.MakeGenericMethod(binding.GetGenericArguments());

            app.MapMethods("/" + template.TrimStart('/'), new[] { method.Method }, context => Handle(context, commandType, send));
        }
    }

    static async Task Handle(HttpContext context, Type commandType, MethodInfo send)
    {
        var body = await new StreamReader(context.Request.Body).ReadToEndAsync(context.RequestAborted);
        var command = (string.IsNullOrWhiteSpace(body) ? null : JsonConvert.DeserializeObject(body, commandType, Json))
                      ?? Activator.CreateInstance(commandType, nonPublic: true)!;

        foreach (var (name, value) in context.Request.RouteValues)
        foreach (var property in commandType.GetProperties().Where(p => p.CanWrite && (p.Name.Equals(name, StringComparison.OrdinalIgnoreCase) || (name == "spaceId" && p.Name == "SpaceIdOrName"))))
            property.SetValue(command, JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value), property.PropertyType, Json));

        var errors = new List<ValidationResult>();
        if (!Validator.TryValidateObject(command, new ValidationContext(command), errors, validateAllProperties: true))
        {
            await Write(context, StatusCodes.Status400BadRequest, new { ErrorMessage = "There was a problem with your request.", Errors = errors.Select(e => e.ErrorMessage).ToArray() });
            return;
        }

        try
        {
            var mediator = context.RequestServices.GetRequiredService<IMediator>();
            var task = (Task)send.Invoke(mediator, new[] { command, context.RequestAborted })!;
            await task;
            await Write(context, StatusCodes.Status200OK, task.GetType().GetProperty(nameof(Task<object>.Result))!.GetValue(task));
        }
        catch (Exception e) when (e is EntityNotFoundException or KeyNotFoundException)
        {
            // A handler that finds no document of an id or name given (016's plan builder throws
            // KeyNotFoundException for a feed the store lacks) answers not found.
            await Write(context, StatusCodes.Status404NotFound, new { ErrorMessage = e.Message });
        }
        catch (Exception e) when (e is DomainException or InvalidOperationException or ArgumentException)
        {
            // The handlers refuse a request they cannot carry out (unknown environments or tenants, a
            // route that does not fit the project, a missing prompted value) with these, their
            // messages written for the caller.
            await Write(context, StatusCodes.Status400BadRequest, new { ErrorMessage = e.Message });
        }
    }

    /// <summary>
    /// Fills a command's get-only auto-properties (such as 020's ReleaseVersion) through their
    /// backing fields, as the commands are made with their non-public parameterless constructors.
    /// </summary>
    class GetOnlyPropertiesResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            var field = member.DeclaringType?.GetField($"<{member.Name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
            if (!property.Writable && field != null)
            {
                property.ValueProvider = new ReflectionValueProvider(field);
                property.Writable = true;
            }
            return property;
        }
    }

    static async Task Write(HttpContext context, int statusCode, object? value)
    {
        context.Response.StatusCode = statusCode;
        context.Response.ContentType = "application/json";
        await context.Response.WriteAsync(JsonConvert.SerializeObject(value, Json), context.RequestAborted);
    }
}
