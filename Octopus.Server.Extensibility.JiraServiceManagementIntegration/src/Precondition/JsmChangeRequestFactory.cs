/*
 * Builds the request used to open a Jira Service Management change. Prefixed project variables are
 * turned into a field-name-to-value map, and a service desk and request type are resolved by name
 * against the live instance. The public overloads all end in the five-argument Create. That
 * overload creates the request type and service desk services for the connection and stores them
 * in fields, which the two private lookups then read. Any lookup that finds nothing throws, so no
 * half-built request is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Server.Extensibility.ITSM.Core;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client.Model;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Client;
using Octopus.Server.Extensibility.JiraServiceManagementIntegration.Model;

namespace Octopus.Server.Extensibility.JiraServiceManagementIntegration.Precondition
{
    class JsmChangeRequestFactory : IChangeRequestFactory<JsmCreateChangeRequest, JsmContext>
    {
        private readonly IJsmServiceDeskServiceFactory serviceDeskServiceFactory;
        private readonly IIJsmRequestTypeServiceFactory requestTypeServiceFactory;
        /// <summary>
        /// Set by each call to the five-argument Create and read by the lookup helpers, so they
        /// carry state only from the most recent call.
        /// </summary>
        private IJsmRequestTypeService? requestTypeService;
        private IJsmServiceDeskService? serviceDeskService;

        public JsmChangeRequestFactory(IJsmServiceDeskServiceFactory serviceDeskServiceFactory, IIJsmRequestTypeServiceFactory requestTypeServiceFactory)
        {
            this.serviceDeskServiceFactory = serviceDeskServiceFactory;
            this.requestTypeServiceFactory = requestTypeServiceFactory;
        }

        public async Task<JsmCreateChangeRequest> Create(string title, JsmContext context, CancellationToken ctx)
        {
            var jsmVariables = new Dictionary<string, string>();

            if (context.VariableSet != null)
            {
                var variables = context.VariableSet.Variables.ToDictionary();

                foreach (var variable in variables)
                {
                    // A key counts only if it carries the JSM prefix and has a '[' before a later
                    // ']'. The text between the first '[' and the last ']' becomes the field name,
                    // so a key ending in "[a[b]]" yields "a[b]".
                    if (variable.Key.StartsWith(SpecialVariables.JiraServiceManagementVariablePrefix))
                    {
                        var startIndex = variable.Key.IndexOf('[');
                        var endIndex = variable.Key.LastIndexOf(']');
                        if (startIndex != -1 && endIndex > startIndex)
                        {
                            var fieldName = variable.Key.Substring(startIndex + 1, endIndex - startIndex - 1);
                            // Dictionary.Add throws on a repeated field name, for example two keys
                            // whose bracketed parts reduce to the same text.
                            jsmVariables.Add(fieldName, variables.Get(variable.Key));
                        }
                    }
                }
            }

            // With no project extension settings the name is null. No service desk name equals
            // null, so the lookup then throws.
            return await this.Create(context.ConnectionParameters, context.ProjectExtensionSettings?.ServiceDeskProjectName, title, jsmVariables, ctx);
        }

        public async Task<JsmCreateChangeRequest> Create(Connection connection, string? serviceDeskName, string title, CancellationToken ctx)
        {
            return await this.Create(connection, serviceDeskName, title, new Dictionary<string, string>(), ctx);
        }

        public async Task<JsmCreateChangeRequest> Create(Connection connection, string? serviceDeskName, string title, Dictionary<string, string> jsmVariables, CancellationToken ctx)
        {
            // Both services must be assigned before the lookups below, which dereference these
            // fields. Each call replaces them.
            this.requestTypeService = await this.requestTypeServiceFactory.Create(connection, ctx);
            this.serviceDeskService = await this.serviceDeskServiceFactory.Create(connection, ctx);

            // Matched exactly and case-sensitively against request type names.
            var requestTypeName = "Request a change";

            var serviceDeskId = await GetServiceDeskId(serviceDeskName, ctx);

            var requestTypeId = await GetRequestTypeId(serviceDeskId, requestTypeName, ctx);

            var createChangeRequest = new JsmCreateChangeRequest(serviceDeskId, title, requestTypeId, jsmVariables);
            return  createChangeRequest;
        }

        private async Task<string> GetRequestTypeId(string serviceDeskId, string requestTypeName, CancellationToken ctx)
        {
            var issueTypes = await this.requestTypeService!.GetAllIssueTypes(ctx);

            // SingleOrDefault throws if more than one issue type has this untranslated name. No
            // match throws the explicit exception.
            var issueType = issueTypes.SingleOrDefault(c => c.UntranslatedName == "[System] Change");
            if (issueType is null)
            {
                throw new Exception("Cannot find issue type named '[System] Change'");
            }

            // A null Values collection gives null and falls into the "Cannot find" exception. The
            // request type must match both the change issue type id and the exact name.
            var requestType = (await this.requestTypeService.GetAllRequestTypes(serviceDeskId, ctx)).Values?.SingleOrDefault(r => r.IssueTypeId == issueType.Id && r.Name != null && r.Name.Equals(requestTypeName));

            if (requestType is null)
            {
                throw new Exception("Cannot find Service Desk request type named '" + requestTypeName + "'");
            }

            return requestType.Id;
        }

        private async Task<string> GetServiceDeskId(string? serviceDeskName, CancellationToken ctx)
        {
            // Names are compared case-insensitively with the invariant culture. A null Values
            // collection reports the desk as not found, and two desks sharing a name make
            // SingleOrDefault throw.
            var serviceDesk = (await this.serviceDeskService!.GetAll(ctx))
                .Values?
                .SingleOrDefault(sd => sd.Name != null && sd.Name.Equals(serviceDeskName, StringComparison.InvariantCultureIgnoreCase));
            if (serviceDesk is null)
            {
                throw new Exception("Service Desk Project '" + serviceDeskName + "' could not be found.");
            }

            return serviceDesk.Id;
        }
    }
}
