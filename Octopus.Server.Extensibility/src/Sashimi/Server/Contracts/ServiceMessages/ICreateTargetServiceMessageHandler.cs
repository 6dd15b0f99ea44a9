using System;
using System.Collections.Generic;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octostache;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Accounts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.ServiceMessages;

/// <summary>
/// Builds the endpoint of a target that a script creates with a service message; ids or names in
/// the message are resolved through the resolvers given.
/// </summary>
public interface ICreateTargetServiceMessageHandler
{
    string AuditEntryDescription { get; }
    string ServiceMessageName { get; }
    IEnumerable<ScriptFunctionRegistration> ScriptFunctionRegistrations { get; }

    Endpoint BuildEndpoint(
        IDictionary<string, string> messageProperties,
        VariableDictionary variables,
        Func<string, string> accountIdResolver,
        Func<string, string> certificateIdResolver,
        Func<string, string> workerPoolIdResolver,
        Func<string, AccountType> accountTypeResolver,
        Func<string, string> feedIdResolver,
        ITaskLog taskLog);
}
