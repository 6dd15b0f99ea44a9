/*
 * Provides the shared base for Kubernetes step handlers, turning step variables into a command
 * builder, YAML data files and label sets. A handler starts from BuildKubernetesCalamariCommand,
 * adds script bodies loaded with LoadScript, and then attaches resource models through
 * BuildConfigMapFile, BuildSecretsFile or BuildFeedSecretsFile. Each of these serializes models
 * with BuildYaml, which uses GenerateSerializer with every string quoted. GetLabels collects user
 * labels plus fixed identifier labels and rewrites any literal value that is not a valid label
 * into a SHA-1 hex digest.
 */
namespace Octopus.Kubernetes.ActionHandler;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Octopus.Extensibility.Actions.Calamari;
using Octopus.Kubernetes.Resources;
using Octopus.Kubernetes.Resources.Configmap;
using Octopus.Kubernetes.TypeConverters;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CommandBuilders;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using Octopus.CoreUtilities.Extensions;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;
using MemoryExtensions = System.MemoryExtensions;
using Octopus.Variables;

internal abstract class KubernetesBaseActionHandler
{
    /// <summary>
    /// Data file names passed to WithDataFileNoBom; only the config map, secret and feed secret
    /// names are used in this class.
    /// </summary>
    protected const string ServiceFileName = "service.yml";
    protected const string DeploymentFileName = "deployment.yml";
    protected const string IngressFileName = "ingress.yml";
    protected const string ConfigMapFileName = "configmap.yml";
    protected const string FeedSecretsFileName = "feedsecrets.yml";
    protected const string SecretFileName = "secret.yml";
    protected const string CustomResourceName = "customresource.yml";

    static readonly HashSet<char> InvalidKubectlFileNameArgumentChars = [..Path.GetInvalidFileNameChars(), ' '];
    /// <summary>
    /// Keys looked up in raw custom resource dictionaries by GetCustomResourceNames.
    /// </summary>
    public const string KindField = "kind";
    public const string MetadataField = "metadata";
    public const string NameField = "name";
    public abstract string Id { get; }
    public DeploymentTargetType DeploymentTargetType => KubernetesConstants.KubernetesDeploymentTargetType;
    protected string LoadScript(string fileName)
    {
        // The resource is found by this type's namespace and assembly, so every script must be
        // embedded under that namespace plus ".Scripts.".
        var type = typeof(KubernetesDeployContainersActionHandler);
        try
        {
            var embeddedResourceName = type.Namespace + ".Scripts." + fileName;
            using (var resourceStream = type.Assembly.GetManifestResourceStream(embeddedResourceName))
            {
                using (var reader = new StreamReader(resourceStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
        catch (ArgumentNullException exception)
        {
            throw new ArgumentNullException("This is most likely because the script " + type.Namespace + ".Scripts." + fileName + " does not exist", exception);
        }
    }

    protected ISerializer GenerateSerializer(bool quoteAllString = false)
    {
        var builder = new SerializerBuilder()
            .WithNamingConvention(CamelCaseNamingConvention.Instance)
            .WithTypeConverter(new BoolObjectConverter())
            .WithTypeConverter(new IntegerListConverter())
            .WithTypeConverter(new StringListConverter())
            .ConfigureDefaultValuesHandling(DefaultValuesHandling.OmitNull);

        // SerializerBuilder.WithTypeConverter changes the builder itself, so the returned value
        // need not be reassigned.
        if (quoteAllString)
        {
            builder.WithTypeConverter(new QuoteAllStringsTypeConverter());
        }

        return builder.Build();
    }

    protected virtual StringDictionary GetLabels(IActionHandlerContext context)
    {
        // User labels come from the DeploymentLabels JSON, and the fixed identifier labels are
        // added to them. Deployment and runbook run ids default to "", so a missing id gives an
        // empty label, and a blank tenant id becomes "untenanted".
        var stringDictionary = new StringDictionary(
             JsonConvert
                 .DeserializeObject<Dictionary<string, string>>(context.Variables.Get("Octopus.Action.KubernetesContainers.DeploymentLabels")
                 .GetJsonObject())
         )
         {
             { "Octopus.Kubernetes.SelectionStrategyVersion", "SelectionStrategyVersion2" },
             { KnownVariables.Project.Id, context.Variables.GetOrThrow(KnownVariables.Project.Id).ToLower() },
             { KnownVariables.Action.Id, context.Variables.GetOrThrow(KnownVariables.Action.Id).ToLower() },
             { KnownVariables.Deployment.Id, context.Variables.Get(KnownVariables.Deployment.Id, "").ToLower() },
             { KnownVariables.RunbookRun.Id, context.Variables.Get(KnownVariables.RunbookRun.Id, "").ToLower() },
             { KnownVariables.Step.Id, context.Variables.GetOrThrow(KnownVariables.Step.Id).ToLower() },
             { KnownVariables.Environment.Id, context.Variables.GetOrThrow(KnownVariables.Environment.Id).ToLower() },
             { KnownVariables.Deployment.Tenant.Id, string.IsNullOrWhiteSpace(context.Variables.Get(KnownVariables.Deployment.Tenant.Id)) ? "untenanted" : context.Variables.GetOrThrow(KnownVariables.Deployment.Tenant.Id).ToLower() }
         };

        // Values for which ContainsAnOctostacheExpression is true keep their text, and every other
        // value goes through SanitiseLabelValues.
        foreach (var (key, value) in stringDictionary)
        {
            if (!value.ContainsAnOctostacheExpression())
                stringDictionary[key] = SanitiseLabelValues(value);
        }

        return stringDictionary;
    }

    /// <summary>
    /// A value is kept if it is empty, or if it has at most 63 characters, starts and ends with a
    /// letter or digit, and otherwise contains only letters, digits, '-', '_' and '.'. For example
    /// "v1.2" is kept, while "my label" (a space) or any 64-character value becomes a 40-character
    /// uppercase hex SHA-1 digest.
    /// </summary>
    static string SanitiseLabelValues(string labelValue) =>
        string.IsNullOrEmpty(labelValue)
        || (labelValue.Length <= 63
            && char.IsLetterOrDigit(labelValue[0])
            && char.IsLetterOrDigit(labelValue[^1])
            && !labelValue.Any(c => !char.IsLetterOrDigit(c) && c != '-' && c != '_' && c != '.'))
        ? labelValue
        : Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(labelValue)));

    protected bool FeatureEnabled(IActionHandlerContext context, string feature)
    {
        // Feature names are compared exactly after splitting on commas with no trimming, so "a, b"
        // does not match "b".
        return context.Variables.Get(KnownVariables.Action.EnabledFeatures, "").Split(',')
            .Contains(feature);
    }

    protected string BuildYaml(params object[] yamlFiles)
    {
        // Null models are dropped, and each remaining model becomes one YAML document with "---\n"
        // before it and "\n" after it. Two models give "---\nA\n---\nB\n", and no models give "".
        return yamlFiles.Where(model => model != null)
            .Select(model => GenerateSerializer(true).Serialize(model))
            .Aggregate("", (current, result) => current + "---\n" + result + "\n");
    }

    protected void BuildSecretsFile(ICollection<Secret> secrets, ICalamariCommandBuilder commandBuilder)
    {
        BuildSecretsFileWithName(secrets, commandBuilder, SecretFileName);
    }

    protected void BuildFeedSecretsFile(ICollection<Secret> secrets, ICalamariCommandBuilder commandBuilder)
    {
        BuildSecretsFileWithName(secrets, commandBuilder, FeedSecretsFileName);
    }

    void BuildSecretsFileWithName(ICollection<Secret> secrets, ICalamariCommandBuilder commandBuilder, string fileName)
    {
        if (secrets == null || !secrets.Any())
        {
            return;
        }

        // Array covariance lets the Secret array act as BuildYaml's params object[], so each
        // secret becomes its own document in one file.
        commandBuilder.WithDataFileNoBom(secrets.ToArray().Map(BuildYaml), fileName);
        // Aggregate serves only as a counter: data entries from all secrets are numbered in one
        // sequence. Secrets with 2 and 1 entries give Secrets[0], [1] and [2], and the final count
        // is discarded.
        secrets
            .SelectMany(secret => secret.Data)
            .Aggregate(0, (index, feedSecret) =>
            {
                commandBuilder.WithVariable($"Octopus.Kubernetes.Secrets[{index}]", feedSecret.Value, true);
                return ++index;
            });
    }

    protected void BuildConfigMapFile(ConfigMap configMap, ICalamariCommandBuilder commandBuilder)
    {
        if (configMap == null)
        {
            return;
        }

        // A single config map is written as one YAML document.
        commandBuilder.WithDataFileNoBom(BuildYaml(configMap), ConfigMapFileName);
    }

    protected string GetCustomResourceNames(IEnumerable<IDictionary<object, object>> customResources)
    {
        if (customResources == null)
        {
            return null;
        }

        // Each resource yields "name:kind", for example "web:Deployment". If metadata is not a
        // dictionary, the name part is empty. Duplicates are removed, the rest are joined with
        // commas, and an empty sequence gives "".
        return customResources
            .Select(resource => (resource[MetadataField] as IDictionary<object, object>)?[NameField] + ":" + resource[KindField]?.ToString())
            .Distinct()
            .ToArray()
            .Map(arr => string.Join(",", arr));
    }

    protected ICalamariCommandBuilder BuildKubernetesCalamariCommand(IActionHandlerContext context, string toolCommand)
    {
        var builder = context
                .CalamariCommand(CalamariFlavours.CalamariStandard, toolCommand)
                .WithKubernetesArguments(context);

        // Every handler except the run-script one ignores action container details when running on
        // the tentacle Kubernetes target type.
        if (Id != "Octopus.KubernetesRunScript"
            && context.DeploymentTargetType == KubernetesConstants.KubernetesTentacleDeploymentTargetType)
        {
            builder.ForceIgnoreActionContainerDetails();
        }

        return builder;
    }

    /// <summary>
    /// Throws an exception, preventing deployment, if the context deployment target type isn't valid.
    /// </summary>
    /// <exception cref="KnownDeploymentFailureException">Thrown when action handler does not have a valid deployment target type.</exception>
    protected static void EnsureValidKubernetesDeploymentTargetType(IActionHandlerContext context)
    {
        if (context.DeploymentTargetType is null || !KubernetesConstants.ValidDeploymentTargetTypes.Contains(context.DeploymentTargetType))
        {
            throw new KnownDeploymentFailureException($"The machine {context.DeploymentTargetName ?? "<unknown>"} will not be deployed to because it is not a {KubernetesConstants.KubernetesDeploymentTargetType.DisplayName} or {KubernetesConstants.KubernetesTentacleDeploymentTargetType.DisplayName} target.");
        }
    }
}
