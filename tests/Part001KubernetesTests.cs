using System.Security.Cryptography;
using System.Text;
using System.Net.Http.Json;
using Autofac;
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model.Environments;
using Octopus.Core.Model.Machines.DeploymentTargets;
using Octopus.Core.Model.Machines.Endpoints;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.ServerTasks;
using Octopus.Core.Model.Variables;
using Octopus.Core.Persistence;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.Projects.Releases;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Spaces;
using Octopus.Server.Tasks;
using Octopus.Variables;
using Octopus.Core.Features.Deployments;
using Octopus.Kubernetes;
using Octopus.Kubernetes.Provider;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Accounts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.CloudTemplates;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;
using Octopostache = Octostache.VariableDictionary;
using ScriptRunnerStandIn;
using AwsAccountTypes = Octopus.Server.Extensibility.Sashimi.Aws.Accounts.AccountTypes;

namespace Octopus.Tests;

/// <summary>
/// Kubernetes targets and steps, through the handlers, validators and target type that the start
/// registers; the script runner's stand-in records the command each step handler builds.
/// </summary>
[Collection(ServerCollection.Name)]
public class Part001KubernetesTests(ServerFactory server)
{
    /// <summary>
    /// Base variables for every Run call and for the containers test. The lowercased forms of these
    /// ids, such as "projects-1" and "step-1", appear in later label assertions. The namespace
    /// "apps" is the one AssertRunsDeploymentScript expects to see passed on.
    /// </summary>
    static readonly Dictionary<string, string> StepVariables = new()
    {
        ["Octopus.Project.Id"] = "Projects-1",
        ["Octopus.Action.Id"] = "Action-1",
        ["Octopus.Step.Id"] = "Step-1",
        ["Octopus.Environment.Id"] = "Environments-1",
        ["Octopus.Action.KubernetesContainers.Namespace"] = "apps",
    };

    CalamariCommandBuilder Run(string handlerId, Dictionary<string, string> variables, DeploymentTargetType? targetType = null)
    {
        // Single throws unless exactly one registered handler has this Id, so a missing or
        // duplicated registration fails the test here.
        var handler = server.Services.GetRequiredService<IEnumerable<IActionHandler>>().Single(h => h.Id == handlerId);
        var dictionary = new Octopostache();
        // Base variables are set first and the test's own after them. A test that names an
        // existing variable again therefore replaces its base value.
        foreach (var (name, value) in StepVariables.Concat(variables))
            dictionary.Set(name, value);
        var context = new ActionHandlerContext(new ImmutableVariableDictionary(dictionary), targetType ?? KubernetesConstants.KubernetesDeploymentTargetType, "k8s-target");
        return (CalamariCommandBuilder)handler.GetCommand(context, null!);
    }

    /// <summary>
    /// Shared checks for steps that run as run-script: both script bodies contain kubectl apply,
    /// and the KubernetesContainers namespace from StepVariables comes out as
    /// Octopus.Action.Kubernetes.Namespace. Indexing Variables throws KeyNotFoundException when a
    /// variable was never written, so an absent variable fails the test too.
    /// </summary>
    static void AssertRunsDeploymentScript(CalamariCommandBuilder command)
    {
        Assert.Equal("run-script", command.ToolCommand);
        Assert.Contains("kubectl apply", command.Variables["Octopus.Action.Script.ScriptBody[Bash]"].Value);
        Assert.Contains("kubectl apply", command.Variables["Octopus.Action.Script.ScriptBody[PowerShell]"].Value);
        Assert.Equal("apps", command.Variables["Octopus.Action.Kubernetes.Namespace"].Value);
    }

    [Fact]
    public void DeployServiceSendsServiceYamlWithSanitisedLabels()
    {
        var command = Run("Octopus.KubernetesDeployService", new()
        {
            ["Octopus.Action.KubernetesContainers.ServiceName"] = "web",
            ["Octopus.Action.KubernetesContainers.ServicePorts"] = "[{\"name\":\"http\",\"port\":\"80\",\"targetPort\":\"8080\"}]",
            ["Octopus.Action.KubernetesContainers.SelectorLabels"] = "{\"app\":\"web\"}",
            ["Octopus.Action.KubernetesContainers.DeploymentLabels"] = "{\"team\":\"has spaces\"}",
        });

        AssertRunsDeploymentScript(command);
        // DataFiles is keyed by the file name the handler passed to WithDataFileNoBom. The indexer
        // throws if the handler never wrote service.yml.
        var yaml = command.DataFiles["service.yml"];
        Assert.Contains("name: web", yaml);
        Assert.Contains("port: 80", yaml);
        // The project id label comes from StepVariables, lowercased and quoted: "Projects-1"
        // becomes "projects-1".
        Assert.Contains("Octopus.Project.Id: \"projects-1\"", yaml);
        // A label value with a space is replaced by its SHA-1 hash over UTF-8 bytes, written as
        // hex. Convert.ToHexString gives uppercase hex, so the expected value is built with the
        // same formula rather than written out.
        Assert.Contains($"team: \"{Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes("has spaces")))}\"", yaml);
        // No tenant variable is supplied, so the tenant label takes the value "untenanted".
        Assert.Contains("Octopus.Deployment.Tenant.Id: \"untenanted\"", yaml);
        // The test enables no features, so SubstituteInFiles is the whole list. The Kustomize test
        // shows the feature being appended after an existing one.
        Assert.Equal("Octopus.Features.SubstituteInFiles", command.Variables["Octopus.Action.EnabledFeatures"].Value);
    }

    [Fact]
    public void DeployIngressSendsIngressAndOneTlsSecretPerCertificate()
    {
        // Both TLS entries name the same certificate variable "Cert" for different hosts. The
        // assertions below expect a single secret for the two entries.
        var command = Run("Octopus.KubernetesDeployIngress", new()
        {
            ["Octopus.Action.KubernetesContainers.IngressName"] = "web-ingress",
            ["Octopus.Action.KubernetesContainers.DefaultRuleServiceName"] = "web",
            ["Octopus.Action.KubernetesContainers.DefaultRulePort"] = "80",
            ["Octopus.Action.KubernetesContainers.IngressTlsCertificates"] = "[{\"certificateVariableName\":\"Cert\",\"hosts\":[\"a.example.com\"]},{\"certificateVariableName\":\"Cert\",\"hosts\":[\"b.example.com\"]}]",
            ["Cert"] = "Certificates-1",
            ["Cert.Name"] = "Site",
            ["Cert.CertificatePem"] = "CERT",
            ["Cert.PrivateKeyPem"] = "KEY",
        });

        AssertRunsDeploymentScript(command);
        Assert.Contains("name: web-ingress", command.DataFiles["ingress.yml"]);
        var secrets = command.DataFiles["feedsecrets.yml"];
        // Splitting on "---\n" with RemoveEmptyEntries drops empty pieces, so Single means the
        // file holds exactly one YAML document.
        Assert.Single(secrets.Split("---\n", StringSplitOptions.RemoveEmptyEntries));
        // The secret name carries the certificate id, Certificates-1, in lowercase.
        Assert.Contains("octopus-certificate-certificates-1", secrets);
        Assert.Contains("kubernetes.io/tls", secrets);
        Assert.True(command.Variables["Octopus.Kubernetes.Secrets[1]"].Sensitive);
        // The private key is passed as a sensitive variable holding the base64 of its UTF-8 bytes.
        // Base64 of "KEY" is "S0VZ".
        Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("KEY")), command.Variables["Octopus.Kubernetes.Secrets[1]"].Value);
    }

    [Fact]
    public void IngressCertificateWithoutPrivateKeyFails()
    {
        // xUnit's Assert.Throws<Exception> passes only for an exception of exactly that type, not
        // a subclass. The certificate below has no PrivateKeyPem.
        var error = Assert.Throws<Exception>(() => Run("Octopus.KubernetesDeployIngress", new()
        {
            ["Octopus.Action.KubernetesContainers.IngressName"] = "web-ingress",
            ["Octopus.Action.KubernetesContainers.IngressTlsCertificates"] = "[{\"certificateVariableName\":\"Cert\"}]",
            ["Cert"] = "Certificates-1",
            ["Cert.Name"] = "Site",
            ["Cert.CertificatePem"] = "CERT",
        }));
        // The message names the certificate by its Name variable ("Site"), not by its id.
        Assert.Contains("'Site' does not have a private-key", error.Message);
    }

    [Fact]
    public void DeploySecretAndConfigMapEvaluateTheirValues()
    {
        // The secret value "#{Password}" is evaluated against the step variables before it is
        // stored.
        var secret = Run("Octopus.KubernetesDeploySecret", new()
        {
            ["Octopus.Action.KubernetesContainers.SecretName"] = "creds",
            ["Octopus.Action.KubernetesContainers.SecretValues"] = "{\"password\":\"#{Password}\"}",
            ["Password"] = "hunter2",
        });
        AssertRunsDeploymentScript(secret);
        // This data file uses JSON-style quoting, unlike service.yml, where plain "name: web" was
        // matched.
        Assert.Contains("\"name\": \"creds\"", secret.DataFiles["secret.yml"]);
        // Each secret entry becomes a sensitive variable named by its key, holding the base64 of
        // the evaluated value.
        Assert.Equal((Convert.ToBase64String(Encoding.UTF8.GetBytes("hunter2")), true), secret.Variables["password"]);
        Assert.Equal("creds", secret.Variables["Octopus.Action.KubernetesContainers.ComputedSecretName"].Value);

        var configMap = Run("Octopus.KubernetesDeployConfigMap", new()
        {
            ["Octopus.Action.KubernetesContainers.ConfigMapName"] = "settings",
            ["Octopus.Action.KubernetesContainers.ConfigMapValues"] = "{\"mode\":\"#{Mode}\"}",
            ["Mode"] = "fast",
        });
        AssertRunsDeploymentScript(configMap);
        // Config map values are evaluated too, but they are written in plain text into
        // configmap.yml rather than into variables.
        Assert.Contains("\"mode\": \"fast\"", configMap.DataFiles["configmap.yml"]);
        Assert.Equal("True", configMap.Variables["Octopus.Action.KubernetesContainers.KubernetesConfigMapEnabled"].Value);
    }

    [Fact]
    public void DeployRawYamlInjectsLabelsInlineAndStagesThePackageOtherwise()
    {
        // With an inline script source the YAML is written out by the handler. Its labels are
        // injected, and it is re-serialised with JSON-style quoting.
        var inline = Run("Octopus.KubernetesDeployRawYaml", new()
        {
            ["Octopus.Action.Script.ScriptSource"] = "Inline",
            ["Octopus.Action.KubernetesContainers.CustomResourceYaml"] = "apiVersion: v1\nkind: ConfigMap\nmetadata:\n  name: raw\ndata:\n  a: b\n",
        });
        Assert.Equal("kubernetes-apply-raw-yaml", inline.ToolCommand);
        var yaml = inline.DataFiles["customresource.yml"];
        Assert.Contains("\"name\": \"raw\"", yaml);
        // The step id label is taken from StepVariables and lowercased.
        Assert.Contains("\"Octopus.Step.Id\": \"step-1\"", yaml);
        Assert.False(inline.StagedPackage);
        Assert.False(inline.IgnoreActionContainerDetails);

        // This run differs from the inline one in both script source and target type, and its
        // assertions check the combined result. The YAML stays in the staged package, and the file
        // glob becomes the SubstituteInFiles target.
        var packaged = Run("Octopus.KubernetesDeployRawYaml", new()
        {
            ["Octopus.Action.Script.ScriptSource"] = "Package",
            ["Octopus.Action.KubernetesContainers.CustomResourceYamlFileName"] = "deploy/*.yaml",
        }, KubernetesConstants.KubernetesTentacleDeploymentTargetType);
        Assert.True(packaged.StagedPackage);
        Assert.Empty(packaged.DataFiles);
        Assert.Equal("deploy/*.yaml", packaged.Variables["Octopus.Action.SubstituteInFiles.TargetFiles"].Value);
        Assert.True(packaged.IgnoreActionContainerDetails);
    }

    [Fact]
    public void ContainersTakeImageAndFeedSecretFromThePackageOfTheirNameBeforeItIsMadeValid()
    {
        // The Deployment resource type is reached by name through reflection. The null-forgiving
        // operators make a missing type or method fail here with a NullReferenceException.
        var type = typeof(KubernetesConstants).Assembly.GetType("Octopus.Kubernetes.Resources.Deployment.Deployment")!;
        // The container name uses an underscore, so the package variables below, keyed by
        // "my_app", only match if lookup happens before the name is made valid.
        var deployment = JsonConvert.DeserializeObject("""{"Spec":{"Template":{"Spec":{"Containers":[{"Name":"my_app"}]}}}}""", type)!;
        var variables = new Octopostache();
        foreach (var (name, value) in StepVariables.Concat(new Dictionary<string, string>
                 {
                     ["Octopus.Action.Package[my_app].Image"] = "registry.example/app:1.0",
                     ["Octopus.Action.Package[my_app].Feed.Username"] = "puller",
                     ["Octopus.Action.Package[my_app].FeedId"] = "Feeds-1",
                 }))
            variables.Set(name, value);

        // Invoke takes the method's arguments as an object array; here that is the single variable
        // dictionary.
        type.GetMethod("PopulateContainersFromPackages")!.Invoke(deployment, [new ImmutableVariableDictionary(variables)]);

        var pod = JObject.FromObject(deployment)["Spec"]!["Template"]!["Spec"]!;
        // After population, the name has its underscore replaced ("my_app" becomes "my-app"), and
        // PackageId holds the image taken from the package variable.
        Assert.Equal(("my-app", "registry.example/app:1.0"), ((string)pod["Containers"]![0]!["Name"]!, (string)pod["Containers"]![0]!["PackageId"]!));
        // One pull secret is added, named from the lowercased FeedId. Only its prefix is asserted,
        // so the rest of the name can vary.
        Assert.StartsWith("octopus-feedcred-feeds-1-", (string)Assert.Single(pod["ImagePullSecrets"]!)["Name"]!);
    }

    [Fact]
    public void KustomizeAndRunScriptBuildTheirCommands()
    {
        // Kustomize appends SubstituteInFiles to the features already enabled, comma separated:
        // "A" becomes "A,Octopus.Features.SubstituteInFiles".
        var kustomize = Run("Octopus.Kubernetes.Kustomize", new() { ["Octopus.Action.EnabledFeatures"] = "A" });
        Assert.Equal("kubernetes-kustomize", kustomize.ToolCommand);
        Assert.Equal("A,Octopus.Features.SubstituteInFiles", kustomize.Variables["Octopus.Action.EnabledFeatures"].Value);
        Assert.True(kustomize.StagedPackage);

        // A git repository script source stages a package. Unlike the raw YAML step on the same
        // tentacle target type, this step keeps the action's container details.
        var script = Run("Octopus.KubernetesRunScript", new() { ["Octopus.Action.Script.ScriptSource"] = "gitrepository" }, KubernetesConstants.KubernetesTentacleDeploymentTargetType);
        Assert.Equal("run-script", script.ToolCommand);
        Assert.True(script.StagedPackage);
        Assert.False(script.IgnoreActionContainerDetails);
        Assert.False(Run("Octopus.KubernetesRunScript", new() { ["Octopus.Action.Script.ScriptSource"] = "Inline" }).StagedPackage);

        // Setting OctopusUseRawScript to "True" makes the run-script handler refuse with
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => Run("Octopus.KubernetesRunScript", new() { ["OctopusUseRawScript"] = "True" }));
    }

    [Fact]
    public void StepsRefuseTargetsThatAreNotKubernetes()
    {
        // An SSH target type is refused before any command is built. The message names the target
        // passed by Run.
        var error = Assert.Throws<KnownDeploymentFailureException>(() => Run("Octopus.KubernetesDeployService", new(), new DeploymentTargetType("Ssh", "SSH")));
        Assert.Contains("k8s-target will not be deployed to", error.Message);
    }

    [Fact]
    public void HealthCheckWritesMachineIdAndClusterThumbprintIntoBothScripts()
    {
        var command = Run("Octopus.HealthCheck.Kubernetes", new()
        {
            ["Octopus.Machine.Id"] = "Machines-7",
            ["Octopus.Action.Kubernetes.ClusterUrl"] = "https://cluster:6443",
            ["Octopus.Action.Kubernetes.Namespace"] = "apps",
        });

        // The expected thumbprint is the base64 SHA-256 of the cluster URL, a colon, and the
        // namespace, hashed over UTF-8 bytes.
        var thumbprint = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes("https://cluster:6443:apps")));
        foreach (var syntax in new[] { "Bash", "PowerShell" })
        {
            var body = command.Variables[$"Octopus.Action.Script.ScriptBody[{syntax}]"].Value!;
            Assert.Contains(thumbprint, body);
            Assert.Contains("Machines-7", body);
            // Both script bodies are checked for any remaining '%' character, as well as for the
            // two inserted values.
            Assert.DoesNotContain("%", body);
        }
    }

    [Fact]
    public void TargetTypeProviderMapsEndpointsBothWays()
    {
        // The provider is picked by its target type. Single fails if no provider, or more than
        // one, is registered for the Kubernetes type.
        var provider = server.Services.GetRequiredService<IEnumerable<IDeploymentTargetTypeProvider>>().Single(p => p.DeploymentTargetType == KubernetesConstants.KubernetesDeploymentTargetType);
        Assert.Contains(AwsAccountTypes.AmazonWebServicesOidcAccountType, provider.SupportedAccountTypes);
        Assert.Equal("Octopus.HealthCheck.Kubernetes", provider.HealthCheckActionHandlerForTargetType.Id);

        // The cluster URL and the EKS cluster name are padded with spaces. This checks that the
        // mapper trims both, while validation still accepts them.
        var resource = new KubernetesEndpointResource
        {
            ClusterUrl = " https://cluster:6443 ",
            Namespace = "apps",
            ClusterCertificate = "Certificates-2",
            Authentication = new KubernetesAwsAuthenticationResource { AccountId = "Accounts-1", ClusterName = " eks ", AssumeRole = true, AssumedRoleArn = "arn:role" }
        };
        Assert.True(provider.Validator.Validate(new ValidationContext<object>(resource)).IsValid);
        // An endpoint with no URL and an empty standard-account sign-in is refused by validation.
        Assert.False(provider.Validator.Validate(new ValidationContext<object>(new KubernetesEndpointResource { Authentication = new KubernetesStandardAccountAuthenticationResource() })).IsValid);

        var mapper = provider.GetMapper(null!);
        // The mapper returns tasks; .Result waits for them on the test thread.
        var endpoint = (KubernetesEndpoint)mapper.CreateModel(resource, null, default).Result;
        Assert.Equal("https://cluster:6443", endpoint.ClusterUrl);
        Assert.Equal("eks", ((KubernetesAwsAuthentication)endpoint.Authentication).ClusterName);
        // DeepClone is compared with Assert.Equal, so this relies on the endpoint's equality
        // comparing values.
        Assert.Equal(endpoint, endpoint.DeepClone());

        var variables = endpoint.ContributeVariables().ToList();
        Assert.Contains(variables, v => v.Name == "Octopus.Action.Kubernetes.EksClusterName" && v.Value == "eks");
        Assert.Contains(variables, v => v.Name == "Certificates-2" && v.Type == Variables.VariableType.Certificate);
        // Assert.Equal compares the sequences in order: the certificate first, then the account.
        Assert.Equal(new[] { ("Certificates-2", DocumentType.Certificate), ("Accounts-1", DocumentType.Account) }, endpoint.GetRelatedDocuments());

        var back = (KubernetesEndpointResource)mapper.MapToResource(endpoint, default).Result;
        Assert.Equal("arn:role", ((KubernetesAwsAuthenticationResource)back.Authentication).AssumedRoleArn);
        // An empty resource, with no URL and no sign-in, is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => mapper.CreateModel(new KubernetesEndpointResource(), null, default));

        // Certificate sign-in with no certificate chosen yet maps both ways.
        var noCertificate = mapper.CreateModel(new KubernetesEndpointResource { ClusterUrl = "https://cluster", Authentication = new KubernetesCertificateAuthenticationResource() }, null, default).Result;
        // A certificate sign-in with no certificate chosen maps to a model and back, and comes
        // back with a null ClientCertificate.
        Assert.Null(((KubernetesCertificateAuthenticationResource)((KubernetesEndpointResource)mapper.MapToResource(noCertificate, default).Result).Authentication).ClientCertificate);
    }

    [Fact]
    public void AuthenticationIsReadFromJsonByItsType()
    {
        // The converter is found among all registered JsonConverters by its type. Single fails if
        // it is registered zero times or more than once.
        var converter = server.Services.GetServices<JsonConverter>().OfType<EndpointWithMultipleAuthenticationResolver>().Single();
        var read = JsonConvert.DeserializeObject<IKubernetesAuthentication>("{\"AuthenticationType\":\"KubernetesAzure\",\"AccountId\":\"Accounts-3\",\"ClusterName\":\"aks\"}", converter);
        // The AuthenticationType field selects the concrete class. The comparison relies on that
        // class's equality comparing values.
        Assert.Equal(new KubernetesAzureAuthentication { AccountId = "Accounts-3", ClusterName = "aks" }, read);
    }

    [Fact]
    public void CloudTemplateHandlerTakesKubernetesYamlOnly()
    {
        var handler = server.Services.GetRequiredService<ICloudTemplateHandler>();
        // Lowercase "kubernetes" YAML is accepted. JSON content is refused even under
        // "Kubernetes", and YAML under another template type is refused too.
        Assert.True(handler.CanHandleTemplate("kubernetes", "kind: Pod\nmetadata:\n  name: a\n"));
        Assert.False(handler.CanHandleTemplate("Kubernetes", "{\"kind\":\"Pod\"}"));
        Assert.False(handler.CanHandleTemplate("AzureResourceGroup", "kind: Pod\n"));
    }

    [Fact]
    public async Task AQueuedDeploymentBuildsItsKubernetesStepForEachTargetOfItsEnvironmentAndEndsWithTheHandlersOutcome()
    {
        // Eight hex characters from a new Guid keep this test's documents distinct from others on
        // the shared server.
        var id = Guid.NewGuid().ToString("N")[..8];
        var space = new SpaceId("Spaces-1");
        var project = new Project("Projects-" + id, "Shop " + id, space) { VariableSetId = "variableset-Projects-" + id };
        var production = new DeploymentEnvironmentBase("Environments-" + id + "p", "Production " + id);
        var test = new DeploymentEnvironmentBase("Environments-" + id + "t", "Test " + id);
        var variables = new VariableSet(new VariableSetDatabaseId(project.VariableSetId));
        // ServiceName is scoped by environment. Only the production value "shop" can apply, since
        // the second declaration is scoped to an environment that is never stored.
        variables.AddVariable(new VariableDeclaration("ServiceName", "shop", false, new ScopeSpecificationBuilder().Set(ScopeField.Environment, production.Id)));
        variables.AddVariable(new VariableDeclaration("ServiceName", "other", false, new ScopeSpecificationBuilder().Set(ScopeField.Environment, "Environments-none")));
        // Namespace is scoped by role, and it matches only targets with the "k8s" role that Target
        // adds.
        variables.AddVariable(new VariableDeclaration("Namespace", "apps", false, new ScopeSpecificationBuilder().Set(ScopeField.Role, "k8s")));
        var process = new DeploymentProcess("deploymentprocess-" + project.Id + "-s1", space, project.Id.ToProjectId())
        {
            IsFrozen = true,
            Steps =
            {
                new DeploymentStep
                {
                    // The step's target roles select targets by role; this is why every target
                    // gets "k8s".
                    Id = "Steps-" + id, Name = "Service", Properties = { ["Octopus.Action.TargetRoles"] = new PropertyValue("k8s") },
                    Actions =
                    {
                        new DeploymentAction
                        {
                            Id = "Actions-" + id, Name = "Service", ActionType = "Octopus.KubernetesDeployService", Properties =
                            {
                                ["Octopus.Action.KubernetesContainers.ServiceName"] = new PropertyValue("#{ServiceName}"),
                                ["Octopus.Action.KubernetesContainers.Namespace"] = new PropertyValue("#{Namespace}"),
                                ["Octopus.Action.KubernetesContainers.ServicePorts"] = new PropertyValue("[{\"name\":\"http\",\"port\":\"80\"}]"),
                            }
                        }
                    }
                }
            }
        };
        // The release points at the process through its snapshot id, and the process is marked
        // frozen.
        var release = new Release(new ReleaseId("Releases-" + id), "1.0.0", project.Id.ToProjectId()) { SpaceId = space, ProjectDeploymentProcessSnapshotId = process.Id };
        // Builds a target with its endpoint, one environment and the "k8s" role.
        DeploymentTarget Target(string name, DeploymentEnvironmentBase environment, Octopus.Core.Model.Machines.Endpoint endpoint)
        {
            var target = new DeploymentTarget("Machines-" + name, space, name);
            target.ChangeEndpoint(endpoint);
            target.ChangeEnvironmentIds([environment.Id.ToDeploymentEnvironmentId()]);
            target.Roles.Add("k8s");
            return target;
        }
        await server.Services.GetRequiredService<IDocumentStore<Project, string>>().Add(project, CancellationToken.None);
        await server.Services.GetRequiredService<IDocumentStore<DeploymentEnvironmentBase, string>>().Add(production, CancellationToken.None);
        await server.Services.GetRequiredService<IDocumentStore<DeploymentEnvironmentBase, string>>().Add(test, CancellationToken.None);
        await server.Services.GetRequiredService<IDocumentStore<VariableSet, VariableSetIdentifier>>().Add(variables, CancellationToken.None);
        await server.Services.GetRequiredService<IDocumentStore<DeploymentProcess, DeploymentProcessIdentifier>>().Add(process, CancellationToken.None);
        await server.Services.GetRequiredService<IDocumentStore<Release, ReleaseId>>().Add(release, CancellationToken.None);
        var targets = server.Services.GetRequiredService<IDocumentStore<DeploymentTarget, string>>();
        // Production holds two Kubernetes tentacle targets, and the second is excluded by name in
        // the request. Test holds only a listening tentacle, which the Kubernetes step refuses.
        await targets.Add(Target("cluster-" + id, production, new KubernetesTentacleEndpoint(null)), CancellationToken.None);
        await targets.Add(Target("vm-" + id, test, new ListeningTentacleEndpoint("https://vm:10933", "AB12")), CancellationToken.None);
        await targets.Add(Target("spare-" + id, production, new KubernetesTentacleEndpoint(null)), CancellationToken.None);

        // The request creates one deployment for each named environment. Awaiting it before
        // RunPass makes sure the tasks are queued first.
        var response = await server.CreateClient().PostAsJsonAsync("/api/Spaces-1/deployments/create/untenanted/v1",
            new { ProjectName = project.Name, ReleaseVersion = "1.0.0", EnvironmentNames = new[] { production.Name, test.Name }, ExcludedMachineNames = new[] { "spare-" + id } });
        // The scope gets its own task queue, and one pass of it runs the queued deployment tasks.
        await using var scope = server.BeginScopeWithOwnTaskQueue();
        await scope.Resolve<ServerTaskQueue>().RunPass(CancellationToken.None);

        var tasks = new Dictionary<string, ServerTask>();
        // Each created deployment is loaded to find its environment, so the tasks can be keyed by
        // environment id below.
        foreach (var created in (JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["DeploymentServerTasks"]!)
        {
            var deployment = await scope.Resolve<IDocumentStore<Deployment, DeploymentId>>().GetAsync(new DeploymentId(created["DeploymentId"]!.ToString()), CancellationToken.None);
            tasks[deployment.EnvironmentId.Value] = await scope.Resolve<IDocumentStore<ServerTask, string>>().GetAsync(deployment.TaskId, CancellationToken.None);
        }
        var deployed = tasks[production.Id];
        Assert.Equal(ServerTaskState.Success, deployed.State);
        // Assert.Single with a predicate requires exactly one command for this task. This shows
        // the excluded "spare" target received none.
        var sent = Assert.Single(server.Services.GetRequiredService<ScriptRunner>().Sent, s => s.TaskId == deployed.Id);
        Assert.Equal("cluster-" + id, sent.TargetName);
        var command = (CalamariCommandBuilder)sent.Command;
        // The namespace and service name are resolved from the role-scoped and environment-scoped
        // variables.
        Assert.Equal("apps", command.Variables["Octopus.Action.Kubernetes.Namespace"].Value);
        Assert.Contains("name: shop", command.DataFiles["service.yml"]);
        // The deployment id label is written lowercased.
        Assert.Contains($"Octopus.Deployment.Id: \"{deployed.Arguments["DeploymentId"]!.ToString().ToLower()}\"", command.DataFiles["service.yml"]);

        var refused = tasks[test.Id];
        Assert.Equal(ServerTaskState.Failed, refused.State);
        // The test environment's only target is not Kubernetes, so its task fails with this
        // message and sends nothing.
        Assert.Equal($"The machine vm-{id} will not be deployed to because it is not a Kubernetes or Kubernetes Tentacle target.", refused.ErrorMessage);
        Assert.DoesNotContain(server.Services.GetRequiredService<ScriptRunner>().Sent, s => s.TaskId == refused.Id);
    }

    /// <summary>
    /// Resolves the test's known names to ids; any other name, such as "nope", gets no id.
    /// </summary>
    static readonly Func<string, string> Resolve = idOrName => idOrName switch { "cert" => "Certificates-1", "aws" => "Accounts-1", "pool" => "WorkerPools-1", _ => "" };

    /// <summary>
    /// One resolver is passed for several resolver parameters. The account type resolver always
    /// answers the AWS account type.
    /// </summary>
    static KubernetesEndpoint CreateTarget(Dictionary<string, string> properties)
        => (KubernetesEndpoint)new KubernetesCreateTargetMessageHandler().BuildEndpoint(properties, new Octopostache(), Resolve, Resolve, Resolve,
            _ => AwsAccountTypes.AmazonWebServicesAccountType, Resolve, null!);

    [Fact]
    public void CreateTargetMessageBuildsEndpointForEachSignIn()
    {
        var certificate = CreateTarget(new() { ["clusterUrl"] = "https://c", ["octopusClientCertificateIdOrName"] = "cert", ["skipTlsVerification"] = "true", ["octopusDefaultWorkerPoolIdOrName"] = "pool" });
        Assert.Equal("Certificates-1", ((KubernetesCertificateAuthentication)certificate.Authentication).ClientCertificate);
        // The string "true" is stored as "True", and the worker pool name resolves to its id.
        Assert.Equal("True", certificate.SkipTlsVerification);
        Assert.Equal("WorkerPools-1", certificate.DefaultWorkerPoolId);

        var aws = (KubernetesAwsAuthentication)CreateTarget(new() { ["octopusAccountIdOrName"] = "aws", ["clusterName"] = "eks", ["awsAssumeRoleArn"] = "arn" }).Authentication;
        // Giving an account and a role ARN sets AssumeRole and leaves UseInstanceRole false.
        Assert.Equal(("Accounts-1", false, true, "eks"), (aws.AccountId, aws.UseInstanceRole, aws.AssumeRole, aws.ClusterName));

        // "TRUE" in capitals still turns on worker credentials.
        var workerCredentials = (KubernetesAwsAuthentication)CreateTarget(new() { ["awsUseWorkerCredentials"] = "TRUE", ["clusterName"] = "eks" }).Authentication;
        Assert.True(workerCredentials.UseInstanceRole);

        // These lines cover each refused combination: certificate with account, account with
        // worker credentials, no sign-in at all, an unresolved account, and certificate with a
        // health check image.
        Assert.Contains("both octopusClientCertificateIdOrName and octopusAccountIdOrName", Assert.Throws<Exception>(() => CreateTarget(new() { ["octopusClientCertificateIdOrName"] = "cert", ["octopusAccountIdOrName"] = "aws" })).Message);
        Assert.Contains("both octopusAccountIdOrName and awsUseWorkerCredentials", Assert.Throws<Exception>(() => CreateTarget(new() { ["octopusAccountIdOrName"] = "aws", ["awsUseWorkerCredentials"] = "true" })).Message);
        Assert.Contains("or awsUseWorkerCredentials must be provided", Assert.Throws<Exception>(() => CreateTarget(new() { ["clusterUrl"] = "https://c" })).Message);
        Assert.Contains("Unable to resolve account with id or name 'nope'", Assert.Throws<Exception>(() => CreateTarget(new() { ["octopusAccountIdOrName"] = "nope" })).Message);
        Assert.Throws<Exception>(() => CreateTarget(new() { ["octopusClientCertificateIdOrName"] = "cert", ["healthCheckContainerImage"] = "img" }));
    }

    /// <summary>
    /// Every registered action validator adds its rules to one InlineValidator, so errors from any
    /// rule set come back together. Packages and git dependencies default to empty.
    /// </summary>
    IList<FluentValidation.Results.ValidationFailure> Validate(string actionType, Dictionary<string, string> properties, IReadOnlyList<PackageReference>? packages = null, IReadOnlyList<GitDependency>? git = null)
    {
        var validator = new InlineValidator<DeploymentActionValidationContext>();
        foreach (var rules in server.Services.GetRequiredService<IEnumerable<IDeploymentActionValidator>>())
            rules.AddDeploymentValidationRule(validator);
        return validator.Validate(new DeploymentActionValidationContext(actionType, properties, packages ?? [], git ?? [])).Errors;
    }

    [Fact]
    public void HelmValidatorWantsTheChartPackageAndHelmExecutableFile()
    {
        // A package with a PackageId serves as the chart, and then no errors arise.
        Assert.Empty(Validate("Octopus.HelmChartUpgrade", new(), [new PackageReference { PackageId = "chart" }]));
        Assert.Contains(Validate("Octopus.HelmChartUpgrade", new(), [new PackageReference { Name = "HelmExe" }]).Select(e => e.ErrorMessage),
            m => m == "Please provide the chart package.");
        // With the chart present, a package named HelmExe on its own yields exactly one error, on
        // the custom Helm executable property.
        Assert.Single(Validate("Octopus.HelmChartUpgrade", new(), [new PackageReference { PackageId = "chart" }, new PackageReference { Name = "HelmExe" }]),
            e => e.PropertyName == "Octopus.Action.Helm.CustomHelmExecutable");
        // A project git source with a single blank git dependency yields exactly one error.
        Assert.Single(Validate("Octopus.HelmChartUpgrade", new() { ["Octopus.Action.Script.ScriptSource"] = "GitRepository", ["Octopus.Action.GitRepository.Source"] = "Project" }, [], [new GitDependency()]));
    }

    [Fact]
    public void IngressValidatorChecksNamesAndRules()
    {
        var good = new Dictionary<string, string>
        {
            ["Octopus.Action.KubernetesContainers.IngressName"] = "web",
            ["Octopus.Action.KubernetesContainers.DefaultRuleServiceName"] = "web",
            ["Octopus.Action.KubernetesContainers.DefaultRulePort"] = "80",
        };
        Assert.Empty(Validate("Octopus.KubernetesDeployIngress", good));
        var errors = Validate("Octopus.KubernetesDeployIngress", new(good) { ["Octopus.Action.KubernetesContainers.IngressName"] = "Bad_Name", ["Octopus.Action.KubernetesContainers.DefaultRulePort"] = "99999" });
        // Bad_Name and port 99999 each give one error. The sequence comparison also fixes their
        // order: name first, then port.
        Assert.Equal(new[] { "Octopus.Action.KubernetesContainers.IngressName", "Octopus.Action.KubernetesContainers.DefaultRulePort" }, errors.Select(e => e.PropertyName));
    }

    [Fact]
    public void RawYamlValidatorChecksYamlAndFilePaths()
    {
        Assert.Empty(Validate("Octopus.KubernetesDeployRawYaml", new() { ["Octopus.Action.KubernetesContainers.CustomResourceYaml"] = "kind: Pod\nmetadata:\n  name: a\n" }));
        // Metadata with no name gives exactly one error.
        Assert.Single(Validate("Octopus.KubernetesDeployRawYaml", new() { ["Octopus.Action.KubernetesContainers.CustomResourceYaml"] = "kind: Pod\nmetadata: {}\n" }));
        var paths = new Dictionary<string, string> { ["Octopus.Action.Script.ScriptSource"] = "Package", ["Octopus.Action.KubernetesContainers.CustomResourceYamlFileName"] = "deploy/app.yaml" };
        Assert.Empty(Validate("Octopus.KubernetesDeployRawYaml", paths));
        // The second of two newline-separated paths climbs with "..", and this gives a single
        // error.
        Assert.Single(Validate("Octopus.KubernetesDeployRawYaml", new(paths) { ["Octopus.Action.KubernetesContainers.CustomResourceYamlFileName"] = "ok.yaml\n../up.yaml" }),
            e => e.ErrorMessage == "The path to your YAML file(s) cannot stem from a root directory or use '.' or '..' directories.");
    }

    [Fact]
    public void DeployContainersValidatorChecksStatefulSetJobAndServiceRules()
    {
        var statefulSet = new Dictionary<string, string>
        {
            ["Octopus.Action.KubernetesContainers.DeploymentResourceType"] = "StatefulSet",
            ["Octopus.Action.KubernetesContainers.DeploymentName"] = "db",
            ["Octopus.Action.KubernetesContainers.Replicas"] = "3",
        };
        Assert.Empty(Validate("Octopus.KubernetesDeployContainers", statefulSet));
        // A non-numeric replica count gives one error, on Replicas only.
        Assert.Single(Validate("Octopus.KubernetesDeployContainers", new(statefulSet) { ["Octopus.Action.KubernetesContainers.Replicas"] = "three" }),
            e => e.PropertyName == "Octopus.Action.KubernetesContainers.Replicas");

        var service = new Dictionary<string, string>
        {
            ["Octopus.Action.EnabledFeatures"] = "Octopus.Features.KubernetesService",
            ["Octopus.Action.KubernetesContainers.ServiceName"] = "web",
            ["Octopus.Action.KubernetesContainers.ServicePorts"] = "[{\"name\":\"http\",\"port\":\"80\"}]",
        };
        Assert.Empty(Validate("Octopus.KubernetesDeployContainers", service));
        // A service port of 99999 falls outside 1 to 65535.
        Assert.Contains(Validate("Octopus.KubernetesDeployContainers", new(service) { ["Octopus.Action.KubernetesContainers.ServicePorts"] = "[{\"name\":\"http\",\"port\":\"99999\"}]" }).Select(e => e.ErrorMessage),
            m => m == "The service ports must all be numbers between 1 and 65535.");

        var job = new Dictionary<string, string>
        {
            ["Octopus.Action.KubernetesContainers.DeploymentResourceType"] = "Job",
            ["Octopus.Action.KubernetesContainers.DeploymentName"] = "migrate",
            ["Octopus.Action.KubernetesContainers.Completions"] = "1",
        };
        Assert.Empty(Validate("Octopus.KubernetesDeployContainers", job));
        // A non-numeric backoff limit gives one error, on BackoffLimit only.
        Assert.Single(Validate("Octopus.KubernetesDeployContainers", new(job) { ["Octopus.Action.KubernetesContainers.BackoffLimit"] = "often" }),
            e => e.PropertyName == "Octopus.Action.KubernetesContainers.BackoffLimit");
    }
}
