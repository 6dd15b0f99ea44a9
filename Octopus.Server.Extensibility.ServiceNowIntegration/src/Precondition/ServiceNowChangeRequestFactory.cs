/*
 * Builds the create payload for a ServiceNow change request, collecting extra fields from prefixed
 * variable names that carry a field name in square brackets.
 */
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.ServiceNowIntegration.Model;

namespace Octopus.Server.Extensibility.ServiceNowIntegration.Precondition;

public class ServiceNowChangeRequestFactory : IChangeRequestFactory<ServiceNowCreateChangeRequest, ServiceNowContext>
{
    public async Task<ServiceNowCreateChangeRequest> Create(string? title, ServiceNowContext context, CancellationToken ctx)
    {
        // Nothing here is awaited; this only satisfies the async signature.
        await Task.CompletedTask;
        var result = new Dictionary<string, string>();
        if (context.VariableSet != null)
        {
            var variables = context.VariableSet.Variables.ToDictionary();
            foreach (var key in variables)
            {
                var keyValue = key.Key;
                if (keyValue.StartsWith(SpecialVariables.ServiceNowVariablePrefix))
                {
                    // For a key ending in [assignment_group] the field is assignment_group; with
                    // [a[b]] the first '[' and last ']' give a[b]. Two keys that yield the same
                    // field make Add throw.
                    var indexOfOpenSquare = keyValue.IndexOf('[');
                    var indexOfCloseSquare = keyValue.LastIndexOf(']');
                    if (indexOfOpenSquare != -1 && indexOfCloseSquare > indexOfOpenSquare)
                    {
                        var fieldName = keyValue.Substring(indexOfOpenSquare + 1, indexOfCloseSquare - indexOfOpenSquare - 1);
                        result.Add(fieldName, variables.Get(keyValue));
                    }
                }
            }
        }

        // A missing short_description leaves this null, so the caller's title is used; an empty
        // value is not null and still wins.
        result.TryGetValue("short_description", out var changeRequestTitle);

        return new ServiceNowCreateChangeRequest(changeRequestTitle ?? title, context.GetChangeType(), result, context.ProjectExtensionSettings?.StandardChangeTemplateName);
    }
}
