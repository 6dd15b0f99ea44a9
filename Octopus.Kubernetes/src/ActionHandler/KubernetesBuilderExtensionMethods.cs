/*
 * Provides extension methods that add Kubernetes-specific arguments and variables to a command
 * builder and return the same builder so calls can be chained.
 */
namespace Octopus.Kubernetes.ActionHandler;

using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;
using Octopus.CoreUtilities.Extensions;
using System.Linq;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using Octopus.Variables;

internal static class KubernetesBuilderExtensionMethods
{
    public static ICalamariCommandBuilder WithExtensions(this ICalamariCommandBuilder builder, params string[] extensions)
    {
        // Null or empty extensions leave the builder unchanged, and otherwise they are joined with
        // commas, so ("a", "b") gives "a,b".
        return extensions.IsNullOrEmpty()
            ? builder
            : builder.WithArgument("extensions", string.Join(',', extensions));
    }

    public static ICalamariCommandBuilder WithKubernetesArguments(this ICalamariCommandBuilder builder, IActionHandlerContext context)
    {
        var kubernetesNamespace = context.Variables.Get("Octopus.Action.KubernetesContainers.Namespace");
        // The namespace is copied under the Action.Kubernetes name only when the variable exists,
        // and an empty string is still copied.
        if (kubernetesNamespace != null)
        {
            builder.WithVariable("Octopus.Action.Kubernetes.Namespace", kubernetesNamespace);
        }

        return builder;
    }
}
