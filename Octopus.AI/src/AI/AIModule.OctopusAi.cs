/*
 * Registers the AI services with Autofac: every IAIPlugin type in the plugin assembly, a factory
 * that turns a chosen set of plugins into a Semantic Kernel, and the RecoveryAgent. The factory
 * reads the Azure OpenAI endpoint, key and deployment name from environment variables each time it
 * runs. A missing setting therefore shows up when a kernel is built, not when the container is
 * built.
 */
using Autofac;
using Autofac.Core;
using Microsoft.Extensions.Logging;
using Microsoft.SemanticKernel;
using Octopus.Ai.Features.RecoveryAgent;
using Octopus.Ai.Plugins;

namespace Octopus.Ai;

public class AIModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);
        builder.RegisterAssemblyTypes(typeof(IAIPlugin).Assembly)
            .Where(t => t.IsAssignableTo<IAIPlugin>())
            .AsSelf()
            .InstancePerDependency();

        // Registered as a Func so each consumer picks which plugins its kernel exposes;
        // RecoveryAgent passes its two plugins.
        builder.Register(context => new Func<IAIPlugin[], Kernel>(plugins => CreateKernelWithPlugins(context, plugins)))
            .InstancePerDependency();

        builder.RegisterType<RecoveryAgent>()
            .AsSelf()
            .InstancePerDependency();
    }

    private static Kernel CreateKernelWithPlugins(IComponentContext context, IAIPlugin[] plugins)
    {
        var aiEndpoint = System.Environment.GetEnvironmentVariable("OCTOPUS__AIClient__OpenApiUri");
        var aiApiKey = System.Environment.GetEnvironmentVariable("OCTOPUS__AIClient__OpenApiKey");
        var deploymentName = System.Environment.GetEnvironmentVariable("OCTOPUS__AIClient__DeploymentName");

        // Throws before any client or kernel is created if the endpoint or the key is missing.
        if (aiEndpoint == null || aiApiKey == null)
            throw new InvalidOperationException(
                "OpenAI API key and URI must be set in environment variables OCTOPUS__AIClient__OpenApiKey and OCTOPUS__AIClient__OpenApiUri.");

        if (deploymentName == null)
            throw new InvalidOperationException(
                "Deployment name must be set in environment variables OCTOPUS__AIClient__DeploymentName");

        System.Net.Http.HttpClient httpClient = null;
        // The handler skips certificate revocation list checks on connections made through this
        // client.
        var handler = new HttpClientHandler()
        {
            CheckCertificateRevocationList = false
        };
        httpClient = new HttpClient(handler);

        var builder = Kernel.CreateBuilder()
            .AddAzureOpenAIChatCompletion(deploymentName, aiEndpoint, aiApiKey,
                httpClient: httpClient);

        // Each plugin's KernelFunction methods become functions the model can call through this
        // kernel.
        foreach (var plugin in plugins)
        {
            builder.Plugins.AddFromObject(plugin);
        }

        return builder.Build();
    }
}
