using Autofac;
using Octopus.AI;
using Octopus.AI.Features.RecoveryAgent;
using Newtonsoft.Json;
using Octopus.Core;
using Octopus.Core.Features.UserPermissions;
using Octopus.Core.Security.MasterKey;
using Octopus.Data.Model.Cloning;
using Octopus.Diagnostics;
using Octopus.Git.Credentials;
using Octopus.Git.Repositories.GitHub.Caching;
using Octopus.Server.Approvals;
using Octopus.Server.Authentication;
using Octopus.Server.Database;
using Octopus.Server.Extensibility.Authentication.HostServices;
using Octopus.Server.Extensibility.Extensions.Infrastructure.Web.Api;
using Octopus.Server.Extensibility.HostServices.Web;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.DeploymentTools;
using Octopus.Server.Extensions;
using Octopus.Server.Sagas;
using Octopus.Server.Tasks;
using Octopus.Server.Web;
using Octopus.Shared.Configuration;
using Octopus.Shared.Util;
using Octopus.Time;
using Octopus.Upgraders;
using SqlServerStandIn;

namespace Octopus.Server;

/// <summary>
/// The start's registrations: the core services, then each part's module and extensions.
/// </summary>
class ServerModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterModule<CoreModule>();
        builder.RegisterType<SystemLog>().As<ISystemLog>().SingleInstance();
        builder.RegisterType<Clock>().As<IClock>().SingleInstance();
        builder.RegisterType<Sleep>().As<ISleep>().SingleInstance();

        // Host services of the sign-in providers and of the routes that extensions add.
        builder.RegisterType<UserService>().As<IUserService>().SingleInstance();
        builder.RegisterType<AuthCookieCreator>().AsSelf().As<IAuthCookieCreator>().SingleInstance();
        builder.RegisterType<UserPermissionService>().As<IUserPermissionService>().SingleInstance();
        builder.RegisterType<InvalidLoginTracker>().As<IInvalidLoginTracker>().SingleInstance();
        builder.RegisterType<AuthenticationConfigurationStore>().As<IAuthenticationConfigurationStore>().SingleInstance();
        builder.RegisterType<UrlEncoder>().As<IUrlEncoder>().SingleInstance();
        builder.RegisterType<ApiActionModelBinder>().As<IApiActionModelBinder>().SingleInstance();

        // The database (the SQL Server stand-in, unless the host gives one), brought up to date by the
        // upgrade scripts at start-up.
        builder.RegisterType<SqlStandInDatabase>().AsSelf().SingleInstance().IfNotRegistered(typeof(SqlStandInDatabase));
        builder.RegisterModule<UpgradersModule>();
        builder.RegisterType<DatabaseUpgrader>().AsSelf();
        builder.RegisterType<DatabaseUpgradeScriptDependencies>().AsSelf().SingleInstance();
        builder.Register(c => new HomeConfiguration(c.Resolve<IHostEnvironment>().ContentRootPath)).As<IHomeConfiguration>().SingleInstance();
        builder.RegisterType<OctopusPhysicalFileSystem>().As<IOctopusFileSystem>().SingleInstance();
        builder.Register(c => new StoredMasterKeyEncryption(DocumentFile.MasterKey(c.Resolve<IHomeConfiguration>()))).As<IMasterKeyEncryption>().SingleInstance();
        builder.RegisterType<DocumentFile>().AsSelf().SingleInstance();
        builder.RegisterType<UpgradeScriptEncryption>().As<IUpgradeScriptEncryption>().SingleInstance();
        builder.RegisterType<UpgradeScriptCertificateParser>().As<IUpgradeScriptCertificateParser>().SingleInstance();
        builder.Register(_ => Serilog.Log.Logger).As<Serilog.ILogger>().ExternallyOwned();
        // Kubernetes targets and steps: the module registers the target type and cloud templates;
        // the step handlers, validators, tools, the authentication resolver and the container
        // cloner are registered by the interfaces they implement.
        builder.RegisterType<FormatIdentifier>().As<IFormatIdentifier>().SingleInstance();
        builder.RegisterModule<Kubernetes.KubernetesModule>();
        var kubernetes = typeof(Kubernetes.KubernetesModule).Assembly;
        builder.RegisterAssemblyTypes(kubernetes).AssignableTo<IActionHandler>().As<IActionHandler>().SingleInstance();
        builder.RegisterAssemblyTypes(kubernetes).AssignableTo<IDeploymentActionValidator>().As<IDeploymentActionValidator>().SingleInstance();
        builder.RegisterAssemblyTypes(kubernetes).AssignableTo<IDeploymentTool>().As<IDeploymentTool>().SingleInstance();
        builder.RegisterType<Kubernetes.EndpointWithMultipleAuthenticationResolver>().As<JsonConverter>().SingleInstance();
        builder.RegisterAssemblyTypes(kubernetes).Where(t => t.IsDefined(typeof(DefaultDeepClonerAttribute), false)).AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<ScriptRunnerStandIn.ScriptRunner>().AsSelf().SingleInstance();

        ApprovalParts.Register(builder);
        builder.RegisterType<ServerTaskQueue>().AsSelf().As<IHostedService>().SingleInstance();
        builder.RegisterType<ExecutionStepRunner>().AsSelf();
        builder.RegisterType<PeriodicBackgroundServiceRunner>().As<IHostedService>().SingleInstance();
        SagaParts.Register(builder);
        ImportExport.ImportExportParts.Register(builder);

        // Part 019 (no module of its own): the caches shared by every Git repository the server reads.
        builder.RegisterType<GitCredentialValidationCache>().As<IGitCredentialValidationCache>().SingleInstance();
        builder.RegisterType<GitHubContentCache>().AsSelf().SingleInstance();

        // 004: the recovery agent, its plugins and the services it calls.
        builder.RegisterModule<AIModule>();
        builder.RegisterType<AIChatContextFactory>().As<IAIChatContextFactory>().InstancePerDependency();
        builder.RegisterType<AIProxyTokenProvider>().As<IAIProxyTokenProvider>().SingleInstance();
        builder.RegisterType<RecoveryAgentConversationRepository>().As<IRecoveryAgentConversationRepository>().InstancePerDependency();
        builder.RegisterType<RecoveryAgentAnalyticsObserver>().As<IRecoveryAgentAnalyticsObserver>().InstancePerDependency();

        // 016: its module (web contributors, the Git runbook-run plan builder, the package-version and
        // Git-ref resolvers, one of each per request) and the handlers of the create-deployment and
        // runbook-run commands that the start's routes send.
        builder.RegisterModule<Octopus.Server.Extensibility.Projects.CreateExecutions.CreateExecutionsModule>();
        builder.RegisterAssemblyTypes(typeof(Octopus.Server.Extensibility.Projects.CreateExecutions.IPackageVersionResolver).Assembly)
            .AsClosedTypesOf(typeof(Octopus.Server.Extensibility.Mediator.IHandleCommand<,>)).InstancePerDependency();

        // 011: the migrator's module (its Kubernetes API host service).
        builder.RegisterModule<Octopus.Migrator.Core.Extensibility.MigratorExtensibilityModule>();

        // 008: live status (see ObservabilityParts).
        Observability.ObservabilityParts.Register(builder);

        Plugins.Register(builder, Plugins.FindModules());
    }
}
