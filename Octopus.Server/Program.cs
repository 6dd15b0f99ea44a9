/*
 * Top-level startup. It configures Serilog from the logging section and subscribes the diagnostic
 * listeners, then registers the controllers and an Autofac container with the server module and
 * builds the app. Before anything is served, it loads the document file, upgrades the database and
 * runs the initializers. A migrator verb stops there after saving the documents. Otherwise the
 * principal middleware, controllers, plug-in endpoints and command routes are mapped, and the app
 * runs until stopped, when the documents are saved.
 */
using System.Diagnostics;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Octopus.Diagnostics.Database;
using Octopus.Logging;
using Octopus.Server;
using Octopus.Server.Authentication;
using Octopus.Server.Database;
using Octopus.Server.Extensibility.Extensions.Infrastructure;
using Octopus.Server.Extensions;
using Octopus.Server.Migrator;
using Octopus.Server.Extensibility.Projects.CreateExecutions.MessageContracts;
using Octopus.Server.Extensibility.Projects.CreateReleases.MessageContracts;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration;
using Octopus.Server.Extensibility.ServiceNowIntegration;
using Octopus.Server.MessageContracts.HttpRoutes;
using Octopus.Server.Web;
using Serilog;

var builder = WebApplication.CreateBuilder(args);

// When the section is absent, default logging options are used.
var loggingOptions = builder.Configuration.GetSection(OctopusLoggingOptions.Section).Get<OctopusLoggingOptions>() ?? new OctopusLoggingOptions();
Log.Logger = new LoggerConfiguration()
    .MinimumLevel.Is(loggingOptions.Logging.LogEventLevel)
    .Enrich.With<MicrosoftNoiseReductionEnricher>()
    .Filter.With<MicrosoftNoiseReductionEnricher>()
    .Filter.With(new HalibutLogEventFilter())
    .EnrichWithExceptionDetails()
    .WireUpRecentLogs()
    .WireUpNLog(loggingOptions)
    .AttemptToWireUpSeq(loggingOptions)
    .AttemptToWireUpSplunk(loggingOptions)
    .AttemptToWireUpSumo(loggingOptions)
    .AttemptToWireUpOpenTelemetry(loggingOptions)
    .WriteTo.Console()
    .CreateLogger();
// The host logs through the static Log.Logger, so that logger has to be assigned above first.
builder.Host.UseSerilog();

// AllListeners reports listeners that already exist as well as later ones, and subscribing before
// the build also catches those created during startup.
DiagnosticListener.AllListeners.Subscribe(new DiagnosticListenerSubscriber());

Controllers.Add(builder.Services, typeof(ServiceNowIntegrationModule).Assembly, typeof(JiraServiceManagementIntegrationModule).Assembly);
builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
builder.Host.ConfigureContainer<ContainerBuilder>(container => container.RegisterModule<ServerModule>());

var app = builder.Build();
var documents = app.Services.GetRequiredService<DocumentFile>();
// Loading comes before the upgrade and the initializers, so they act on the documents from the
// last run.
documents.Load();
// This save fires only once the app has run and stopped; the migrator path never runs the app, so
// it saves explicitly below.
app.Lifetime.ApplicationStopped.Register(documents.Save);
app.Services.GetRequiredService<DatabaseUpgrader>().Upgrade();
foreach (var initializer in app.Services.GetRequiredService<IEnumerable<IExecuteWhenDatabaseInitializes>>())
    await initializer.Execute(CancellationToken.None);
// Configure options are applied before the verb check, so they take effect for migrator runs too.
Plugins.Configure(app.Services, args);
if (MigratorCommands.IsMigratorCommand(args))
{
    // The migrator's verbs run against the store and exit; the server is not started.
    Environment.ExitCode = MigratorCommands.Run(app.Services, args);
    documents.Save();
    return;
}

OctopusPrincipal.Use(app);
Controllers.Map(app);
Plugins.MapEndpoints(app);
CommandRoutes.Map(app, typeof(CreateChannelCommandRoute).Assembly, typeof(CreateReleaseCommandV1HttpRoute).Assembly, typeof(CreateDeploymentUntenantedCommandV1HttpRoute).Assembly);
// app.Urls holds the bound addresses only once the app has started, hence the ApplicationStarted
// callback.
app.Lifetime.ApplicationStarted.Register(() => Log.Information("Octopus Server started, listening on {Urls}", string.Join(", ", app.Urls)));
// Blocks until shutdown; ApplicationStopped then triggers the document save.
app.Run();

public partial class Program;
