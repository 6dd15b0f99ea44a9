/*
 * Scans the application's base folder for assemblies named Octopus.*.dll and collects their
 * plug-in modules. Register adds each module, together with the endpoint registrars of its
 * assembly, to an Autofac ContainerBuilder, so it runs before the container is built. MapEndpoints
 * and Configure resolve from the built services, so they run after the build. Each mapped route
 * resolves its action per request from that request's services.
 */
using System.Reflection;
using Autofac;
using Autofac.Core;
using Octopus.Server.Extensibility.Extensions;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;
using Octopus.Server.Extensibility.HostServices.Web;

namespace Octopus.Server.Extensions;

/// <summary>
/// The plug-ins: every Autofac module marked [OctopusPlugin] in the server's assemblies. Each is
/// registered with the routes that its assembly declares, and those routes are served.
/// </summary>
static class Plugins
{
    public static IReadOnlyList<Type> FindModules()
    {
        var modules = new List<Type>();
        foreach (var path in Directory.GetFiles(AppContext.BaseDirectory, "Octopus.*.dll"))
        {
            Assembly assembly;
            try
            {
                // GetAssemblyName throws BadImageFormatException for a file that is not a managed
                // assembly, so such a file is skipped rather than ending the scan.
                assembly = Assembly.Load(AssemblyName.GetAssemblyName(path));
            }
            catch (BadImageFormatException)
            {
                continue;
            }

            // A type counts only if it both implements IModule and carries the attribute;
            // LoadableTypes lets an assembly with some unloadable types still contribute the rest.
            modules.AddRange(LoadableTypes(assembly).Where(t => typeof(IModule).IsAssignableFrom(t) && t.GetCustomAttribute<OctopusPluginAttribute>() != null));
        }

        return modules;
    }

    public static void Register(ContainerBuilder builder, IEnumerable<Type> modules)
    {
        foreach (var module in modules)
        {
            // Activator.CreateInstance needs a public parameterless constructor on the module
            // type.
            builder.RegisterModule((IModule)Activator.CreateInstance(module)!);
            builder.RegisterAssemblyTypes(module.Assembly).AssignableTo<RegistersEndpoints>().As<RegistersEndpoints>();
        }
    }

    public static void MapEndpoints(WebApplication app)
    {
        foreach (var endpoints in app.Services.GetRequiredService<IEnumerable<RegistersEndpoints>>())
        foreach (var registration in endpoints.Registrations)
        {
            app.MapMethods(registration.Path, new[] { registration.Method }, async context =>
            {
                // When CanInvoke refuses the request, the answer is 404 and the action is never
                // resolved.
                if (!registration.Invocation.CanInvoke(context))
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }

                // ActionType must be registered in the container and implement IAsyncApiAction, or
                // the resolve or the cast throws.
                var action = (IAsyncApiAction)context.RequestServices.GetRequiredService(registration.ActionType);
                await action.ExecuteAsync(context);
            });
        }

        // The API's root document: the links that the parts contribute.
        app.MapGet("/api", (IEnumerable<IHomeLinksContributor> contributors) =>
            Results.Json(new { Links = contributors.SelectMany(c => c.GetLinksToContribute()).ToDictionary(l => l.Key, l => l.Value) }));
    }

    /// <summary>
    /// Applies the configure command's options given on the command line ("--name=value").
    /// </summary>
    public static void Configure(IServiceProvider services, IEnumerable<string> args)
    {
        // ToDictionary throws on two options whose names differ only in case, even from different
        // contributors.
        var options = services.GetRequiredService<IEnumerable<IContributeToConfigureCommand>>().SelectMany(c => c.GetOptions()).ToDictionary(o => o.Name, StringComparer.OrdinalIgnoreCase);
        foreach (var arg in args.Where(a => a.StartsWith("--") && a.Contains('=')))
        {
            var separator = arg.IndexOf('=');
            // For "--port=8080", separator is 6, the name is arg[2..6] = "port" and the value is
            // "8080"; everything after the first '=' is the value, so "--a=b=c" gives "b=c".
            // Unknown names are ignored.
            if (options.TryGetValue(arg[2..separator], out var option))
                option.Action(arg[(separator + 1)..]);
        }
    }

    static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException ex)
        {
            // Types that failed to load come back as null in ex.Types and are dropped.
            return ex.Types.Where(t => t != null)!;
        }
    }
}
