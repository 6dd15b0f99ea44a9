using Autofac;
using NServiceBus;
using Octopus.Core.ExecutionsV2.Infrastructure;
using Octopus.Core.Features.Spaces;
using Octopus.Core.Infrastructure.DomainEvents;
using Octopus.Core.Orchestration.ServerTasks;
using Octopus.Core.Persistence;
using Octopus.Core.Persistence.Database;
using Octopus.Core.Tasks;
using Octopus.Server.ServiceBus;
using Microsoft.EntityFrameworkCore;

namespace Octopus.Server.Sagas;

/// <summary>
/// Part 012 (no module of its own): the saga repository, the saga task names and their toggle, and
/// the handlers of its bus messages and domain events; with the bus, in process, and the database
/// context that they run on.
/// </summary>
static class SagaParts
{
    public static void Register(ContainerBuilder builder)
    {
        builder.RegisterType<InProcessServiceBus>().AsSelf().As<ICoreServiceBus>().As<IHostedService>().SingleInstance();
        builder.RegisterType<OctopusDbContextFactory>().As<IDbContextFactory<OctopusDbContext>>().SingleInstance();
        builder.RegisterType<OctopusDbContextProvider>().AsSelf().As<IOctopusDbContextProvider>().InstancePerMatchingLifetimeScope(OctopusDbContextProvider.UnitOfWorkTag);
        builder.RegisterType<IdAllocator>().As<IIdAllocator>().SingleInstance();
        builder.RegisterType<CleanupDeletedSpace>().As<ICleanupDeletedSpace>().InstancePerDependency();
        builder.RegisterType<RunningTaskLookup>().As<IRunningTaskLookup>().InstancePerDependency();

        builder.RegisterGeneric(typeof(SagaRepository<>)).As(typeof(ISagaRepository<>)).InstancePerDependency();
        builder.RegisterType<SagaServerTaskNames>().As<ISagaServerTaskNames>().InstancePerDependency();
        builder.RegisterType<DeleteSpacesSagaFeatureToggle>().AsSelf().InstancePerLifetimeScope();
        builder.RegisterAssemblyTypes(typeof(SagaRepository<>).Assembly).AsClosedTypesOf(typeof(IHandleMessages<>)).InstancePerDependency();
        builder.RegisterAssemblyTypes(typeof(SagaRepository<>).Assembly).AsClosedTypesOf(typeof(IHandleDomainEvent<>)).InstancePerDependency();
    }
}
