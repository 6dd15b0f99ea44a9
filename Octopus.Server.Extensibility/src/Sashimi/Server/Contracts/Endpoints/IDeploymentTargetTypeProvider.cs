using System;
using System.Collections.Generic;
using Autofac;
using FluentValidation;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Accounts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ServiceMessages;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

/// <summary>A kind of deployment target: its endpoint's API type, validator, mapper, health check, discovery and the script message that creates one.</summary>
public interface IDeploymentTargetTypeProvider
{
    DeploymentTargetType DeploymentTargetType { get; }
    IActionHandler HealthCheckActionHandlerForTargetType { get; }
    IActionHandler DiscoveryActionHandlerForTargetType { get; }
    IValidator Validator { get; }
    Type ApiType { get; }
    IEnumerable<AccountType> SupportedAccountTypes { get; }
    IEnumerable<(string, object)> GetFeatureUsage(IEndpointMetricContext context);
    IMapEndpoint GetMapper(ILifetimeScope lifetimeScope);
    ICreateTargetServiceMessageHandler CreateTargetServiceMessageHandler { get; }
}
