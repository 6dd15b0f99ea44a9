using Autofac;
using Octopus.ImportExport;
using Octopus.Server.Extensibility.Mediator;

namespace Octopus.Server.ImportExport;

/// <summary>
/// Part 005: its ImportExportModule (the exporter, the importer, the document sources and the
/// services of the archive upload, listing and preview), and the handlers of its commands and
/// requests, which the module does not register.
/// </summary>
static class ImportExportParts
{
    public static void Register(ContainerBuilder builder)
    {
        var part = typeof(ImportExportModule).Assembly;
        builder.RegisterModule<ImportExportModule>();
        builder.RegisterAssemblyTypes(part).AsClosedTypesOf(typeof(IHandleCommand<,>)).InstancePerDependency();
        builder.RegisterAssemblyTypes(part).AsClosedTypesOf(typeof(IHandleRequest<,>)).InstancePerDependency();
    }
}
