/*
 * Walks an exported object graph by reflection and rewrites every value that looks like a document
 * ID by appending WellKnownIdSuffix, so two exports of the same data can be compared by ID.
 * UpdateDocument is the entry point. On one object it runs a fixed series of Process passes, each
 * aimed at one shape of data: string Id properties, reference collections, tiny types, scope
 * specifications, action property dictionaries, composite IDs and JObjects. It then recurses into
 * nested properties whose type namespace starts with "Octopus" or "Sashimi". Plain string Id
 * properties and the three kinds of reference collection are handed to abstract Handle methods, so
 * derived classes choose how those are rewritten, while TryObscureId is the shared rule for
 * deciding whether a string is an ID. All passes share one per-instance cache of reflected
 * properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Octopus.Core.Model.Feeds;
using Octopus.Core.Model.Lifecycles;
using Octopus.Core.Model.Packages;
using Octopus.Core.Model.Projects;
using Octopus.Core.Model.TagSets;
using Octopus.Core.Model.Tenants;
using Octopus.Core.Model.Variables;
using Octopus.Core.Model.WorkerPools;
using Octopus.Core.Persistence;
using Octopus.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Lifecycles;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Certificates;
using Octopus.Server.MessageContracts.Features.Channels;
using Octopus.Server.MessageContracts.Features.DeploymentEnvironments;
using Octopus.Server.MessageContracts.Features.Feeds;
using Octopus.Server.MessageContracts.Features.LibraryVariables;
using Octopus.Server.MessageContracts.Features.Machines;
using Octopus.Server.MessageContracts.Features.Projects;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Server.MessageContracts.Features.Targets;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.TinyTypes;
using Octopus.Variables;
using Octopus.Variables.Special;

namespace Octopus.ImportExport.Export
{
    /// <summary>
    /// Base for exporters that rewrite IDs in place. A subclass supplies the four Handle hooks and
    /// calls UpdateDocument for each document it exports.
    /// </summary>
    public abstract class ExportDocumentIdBase
    {
        //lets users compare a Space to a Space Universal Export (spaces migration testing)
        public const string WellKnownIdSuffix = "D4C63A85E7894C5D8C20D9297FEA1A43";

        //rewrite the ID portion so the ID won't match any document, lets us keep things like step dependencies for partial exports
        public const string NonExistingIdSuffix = "NonExisting-82ABFF317D334664E2";

        /// <summary>
        /// Anchored at both ends, so the whole value must match one alternative: a tag ID (prefix,
        /// alphanumeric part, then a number with no leading zero), a user-password ID, one of many
        /// type-name prefixes followed by one alphanumeric part, a feed-type or
        /// environment-sort-order description followed by one alphanumeric part, or a machine
        /// prefix followed by a hyphenated segment and an alphanumeric part.
        /// </summary>
        static readonly Regex idRegex = new Regex(
            "^(?:(" +
            "(" + typeof(TagSet).NonAbstractPrefixedTypeNames() + ")-[a-zA-Z0-9]+-[1-9][0-9]*" + ")|(" +
            "(" + typeof(IUserPassword).NonAbstractPrefixedTypeNames() + ")-[a-zA-Z0-9]+" + ")|((" +
            "(" + typeof(IUser).NonAbstractPrefixedTypeNames() + ")|(" +
            typeof(IGitReference).NonAbstractPrefixedTypeNames() + ")|(" +
            typeof(ILifecycle).NonAbstractPrefixedTypeNames() + ")|(" +
            typeof(ILibraryVariableSet).NonAbstractPrefixedTypeNames() + ")|(" +
            typeof(TagSet).NonAbstractPrefixedTypeNames() + ")|(" +
            typeof(IDeploymentEnvironment).NonAbstractPrefixedTypeNames() + ")|(" +
            typeof(IProject).NonAbstractPrefixedTypeNames() + ")|(" +
            typeof(IFeed).NonAbstractPrefixedTypeNames() + ")|(" +
            typeof(IChannel).NonAbstractPrefixedTypeNames() + ")|(" +
            typeof(ICertificate).NonAbstractPrefixedTypeNames() + ")|(" +
            typeof(ITarget).NonAbstractPrefixedTypeNames() + ")|(" +
            typeof(WorkerPool).NonAbstractPrefixedTypeNames() + ")|(" +
            typeof(ITenant).NonAbstractPrefixedTypeNames() + ")|(" +
            typeof(IRunbook).NonAbstractPrefixedTypeNames() + ")" +
            ")-[a-zA-Z0-9]+" + ")|(" +
            "(" + FeedType.ArtifactoryGeneric.GetEnumDescription() + ")-[a-zA-Z0-9]+" + ")|((" +
            "(" + FeedType.GitHub.GetEnumDescription() + ")|(" +
            FeedType.Nuget.GetEnumDescription() + ")|(" +
            FeedType.Maven.GetEnumDescription() + ")|(" +
            FeedType.Docker.GetEnumDescription() + ")|(" +
            FeedType.OctopusProject.GetEnumDescription() + ")" +
            ")-[a-zA-Z0-9]+" + ")|((" +
            "(" + EnvironmentSortOrder.VersionAscending.GetEnumDescription() + ")|(" +
            EnvironmentSortOrder.VersionDescending.GetEnumDescription() + ")|(" +
            EnvironmentSortOrder.AlphabeticallyAscending.GetEnumDescription() + ")|(" +
            EnvironmentSortOrder.AlphabeticallyDescending.GetEnumDescription() + ")|(" +
            EnvironmentSortOrder.Manual.GetEnumDescription() + ")" +
            ")-[a-zA-Z0-9]+" + ")|(" + "(" +
            typeof(IMachine).NonAbstractPrefixedTypeNames() + ")-" +
            "[a-zA-Z0-9-]+-[a-zA-Z0-9]+" + ")" + ")$");

        /// <summary>
        /// Matches tag canonical values of the form "left/right". The right side must be a full tag
        /// ID. The left side may only be a run of the tag-set type-name prefixes, or nothing at
        /// all. TryObscureId then tests each slash-separated part against idRegex on its own.
        /// </summary>
        static readonly Regex tagRegex = new Regex(
            "^(" +
            "(" + typeof(TagSet).NonAbstractPrefixedTypeNames() + ")" +
            ")*([/])(" +
            "(" + typeof(TagSet).NonAbstractPrefixedTypeNames() + ")-[a-zA-Z0-9]+-[1-9][0-9]*" + ")" + "$"
        );

        /// <summary>
        /// Case-sensitive test for action property keys ending in "Id". A key ending in "Ids" fails
        /// it and falls through to idCollectionPropertyNameRegex.
        /// </summary>
        static readonly Regex idPropertyNameRegex = new Regex("Id$");

        /// <summary>
        /// Compared with EndsWith and OrdinalIgnoreCase in ProcessPropertiesDictionary, so entries
        /// act as case-insensitive key suffixes, not whole keys, and their casing here does not
        /// matter.
        /// </summary>
        static readonly List<string> idPropertiesToExclude = new List<string>
        {
            "symmetrickey",
            "source",
            "sourcedetails",
            "remote",
            "sourceremote",
            "PermanentProxyAccountTokenId",
            "ProxyClientCertificateId",
            "proxystateid",
            "xrayscancommentid",
            "action.octopus.kubernetes-agent.releaseName",
            "action.octopus.kubernetes-agent.retry.tracker",
            "Octopus.Step.ConditionVariableExpression"
        };

        /// <summary>
        /// Keys ending in "Ids" are treated as comma-separated ID lists, and each element is
        /// rewritten on its own.
        /// </summary>
        static readonly Regex idCollectionPropertyNameRegex = new Regex("Ids$");

        /// <summary>
        /// Scope values under these fields are copied unchanged. Values under any other field go
        /// through TryObscureId.
        /// </summary>
        static readonly ScopeField[] ScopeFieldsThatShouldBePassedThrough = new[]
            { ScopeField.Step, ScopeField.Machine, ScopeField.TenantTag, ScopeField.MachineRole, ScopeField.AzureCloudServiceName, ScopeField.Slot};
        /// <summary>
        /// Looked up once per process. ProcessTenantProjectEnvironments uses it to read the
        /// tenant's project-to-environments dictionary and to replace it.
        /// </summary>
        static readonly PropertyInfo TenantExportProjectEnvironmentsProperty = typeof(TenantExport).GetProperty("ProjectEnvironments");
        static readonly PropertyInfo TenantExportVariableScopesProperty = typeof(TenantExport).GetProperty("Project");

        readonly IVariableTypeRegistry variableTypeRegistry;
        /// <summary>
        /// Filled lazily by GetProperties and keyed by runtime type. It lives as long as this
        /// instance, so repeated documents of one type reflect only once.
        /// </summary>
        readonly Dictionary<Type, PropertyInfo[]> propertiesCache;

        protected ExportDocumentIdBase(IVariableTypeRegistry variableTypeRegistry)
        {
            this.variableTypeRegistry = variableTypeRegistry;
            propertiesCache = new Dictionary<Type, PropertyInfo[]>();
        }

        /// <summary>
        /// Rewrites one object, then recurses into its child objects. The pass order matters:
        /// ProcessProperties hands string Id properties to the derived class first, and the later
        /// passes cover the other shapes. The final loop skips reference collections and
        /// dictionaries because the earlier passes have already handled them.
        /// </summary>
        protected void UpdateDocument(object? document, ITaskLog taskLog)
        {
            // Null leaves are common during recursion, such as unset child objects, and end that
            // branch.
            if (document == null) return;

            ProcessProperties(document);
            ProcessStringReferenceCollections(document, taskLog);
            ProcessTinyTypeReferenceCollections(document, taskLog);
            ProcessKeyedReferenceCollections(document, taskLog);
            ProcessAction(document, taskLog);
            ProcessLifecyclePhase(document, taskLog);
            ProcessOtherEnumerableCollections(document, taskLog);
            ProcessScopeSpecification(document, taskLog);
            ProcessTenantProjectEnvironments(document);
            ProcessPackageReferences(document);
            ProcessActionContainer(document);
            ProcessVariables(document, taskLog);
            ProcessRunbooks(document);
            ProcessTinyTypes(document);
            ProcessCompositeIds(document);
            ProcessActionParameters(document);
            ProcessJObjects(document);

            try
            {
                // The namespace test limits recursion to model types. It keeps the walk out of
                // strings and framework types, whose namespace is System.
                foreach (var property in GetProperties(document).Where(p => (p.PropertyType.Namespace!.StartsWith("Octopus", StringComparison.Ordinal) || p.PropertyType.Namespace.StartsWith("Sashimi", StringComparison.Ordinal)) && !p.IsAReferenceCollection() && !p.IsADictionary()))
                {
                    var propertyValue = property.GetValue(document);

                    UpdateDocument(propertyValue, taskLog);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown with its stack intact. A failure deep in
                // the graph is therefore logged once at each level on the way up.
                taskLog.Error(ex, "Error processing " + document.GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Finds enumerable properties that are neither reference collections nor dictionaries,
        /// where the property type or one of its generic arguments is in an Octopus namespace. Each
        /// element is passed back to UpdateDocument, so lists of nested model objects are rewritten
        /// too.
        /// </summary>
        void ProcessOtherEnumerableCollections(object document, ITaskLog taskLog)
        {
            try
            {
                foreach (var property in GetProperties(document).Where(x =>
                             x.IsAReferenceCollection() == false
                             && x.IsADictionary() == false
                             && x.PropertyType.IsAssignableTo<IEnumerable>()
                             && (x.PropertyType.IsGenericType && x.PropertyType.GenericTypeArguments.Any(a =>
                                 a.Namespace != null && a.Namespace.StartsWith("Octopus", StringComparison.Ordinal)) || x.PropertyType.Namespace != null && x.PropertyType.Namespace.StartsWith("Octopus",
                                 StringComparison.Ordinal))))
                {
                    var value = (IEnumerable)property.GetValue(document)!;
                    // An unset collection property is skipped instead of being enumerated.
                    if (value is null)
                    {
                        continue;
                    }

                    foreach (var item in value)
                    {
                        UpdateDocument(item, taskLog);
                    }
                }
            }
            catch (Exception ex)
            {
                taskLog.Error(ex, "Error processing enumerable collection " + document.GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Rebuilds each ScopeSpecification property with a fresh builder instead of editing it in
        /// place, then assigns the built result back. For example, a Machine scope keeps its
        /// values, while a scope under a field not listed in ScopeFieldsThatShouldBePassedThrough
        /// has each value passed through TryObscureId.
        /// </summary>
        void ProcessScopeSpecification(object document, ITaskLog taskLog)
        {
            try
            {
                foreach (var property in GetProperties(document).Where(x => x.PropertyType == typeof(ScopeSpecification)))
                {
                    var builder = new ScopeSpecificationBuilder();
                    foreach (var scope in (ScopeSpecification)property.GetValue(document)!)
                    {
                        // Builder.Set returns the builder, so the reassignment carries every key
                        // forward into Build.
                        builder = builder.Set(scope.Key, scope.Value.Select(v => ScopeFieldsThatShouldBePassedThrough.Contains(scope.Key) ? v : TryObscureId(v)).ToArray());
                    }
                    property.SetValue(document, builder.Build());
                }
            }
            catch (Exception ex)
            {
                taskLog.Error(ex, "Error processing ScopeSpecification " + document.GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Applies only to VariableDeclaration objects. The value is rewritten through the
        /// declaration builder, and only the resulting Value is copied back onto the original
        /// object through reflection.
        /// </summary>
        void ProcessVariables(object document, ITaskLog taskLog)
        {
            try
            {
                if (document.GetType().IsAssignableTo<VariableDeclaration>() == false) return;
                // Single throws unless the reflected type has exactly one property named Value.
                var valueProperty = GetProperties(document).Single(p => p.Name == nameof(VariableDeclaration.Value));
                var value = (VariableDeclaration)document;

                if (variableTypeRegistry.GetDocumentType(value.Type) == null)
                {
                    //just leave v1 custom variables alone because we don't have access to the custom value type
                    return;
                }

                var obscured = new VariableDeclarationBuilder(value)
                    .SetValue(TryObscureId(value.Value))
                    .Build();
                // Only Value is written back. Every other field of the original declaration stays
                // as it was.
                valueProperty.SetValue(document, obscured.Value);
            }
            catch (Exception ex)
            {
                taskLog.Error(ex, "Error processing Variables " + document.GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Rewrites both the project ID keys and the environment IDs in each value, then replaces
        /// the whole dictionary. Dictionary.Add throws if two keys end up equal after rewriting.
        /// </summary>
        void ProcessTenantProjectEnvironments(object document)
        {
            if (document.GetType().IsAssignableTo<TenantExport>() == false)
                return;
            var unobscured = (IDictionary<ProjectId, ReferenceCollection<DeploymentEnvironmentId>>)TenantExportProjectEnvironmentsProperty.GetValue(document)!;
            var obscured = new Dictionary<ProjectId, ReferenceCollection<DeploymentEnvironmentId>>();
            foreach (var projectEnvironment in unobscured)
            {
                var environments = TryObscureReferenceCollection(projectEnvironment.Value);
                obscured.Add(TryObscureId(projectEnvironment.Key), environments);
            }

            TenantExportProjectEnvironmentsProperty.SetValue(document, obscured);
        }

        void ProcessRunbooks(object document)
        {
            if (!document.GetType().IsAssignableTo<Runbook>())
                return;

            // Environments is replaced through ReplaceAll on the existing collection rather than
            // by assigning a new one.
            var runbook = (Runbook)document;
            // Using ToArray so that we don't try to mutate the collection we are enumerating
            runbook.Environments.ReplaceAll(runbook.Environments.Select(x => TryObscureId(x.Value).ToDeploymentEnvironmentId()).ToArray());
        }

        /// <summary>
        /// FeedIdOrName may hold either an ID or a name. TryObscureId changes only values matching
        /// the ID patterns, so names pass through as they are.
        /// </summary>
        private void ProcessPackageReferences(object document)
        {
            if (!document.GetType().IsAssignableTo<PackageReference>())
            {
                return;
            }

            var packageReference = (PackageReference)document;
            if (packageReference.FeedIdOrName != null)
            {
                packageReference.FeedIdOrName = TryObscureId(packageReference.FeedIdOrName.Value).ToFeedIdOrName();
            }
        }

        /// <summary>
        /// Runs only for actions linked to an action template. Each property value that parses as a
        /// JSON object with a string FeedId gets that FeedId rewritten and is stored back as
        /// compact JSON.
        /// </summary>
        void ProcessActionParameters(object document)
        {
            if (!document.GetType().IsAssignableTo<DeploymentAction>())
                return;

            var action = (DeploymentAction)document;
            if (action.GetActionTemplateId() == null)
                return;

            // ToList takes a snapshot of the entries, because the loop assigns into
            // action.Properties while it runs.
            foreach (var property in action.Properties.ToList())
            {
                try
                {
                    var obj = JObject.Parse(property.Value.Value);
                    // A missing FeedId, a non-object value or text that is not JSON throws here.
                    // The catch below then leaves that property untouched and moves on to the next
                    // one.
                    obj["FeedId"] = TryObscureId(obj["FeedId"]!.Value<string>()!);
                    action.Properties[property.Key] = new PropertyValue(obj.ToString(Newtonsoft.Json.Formatting.None), false);
                }
                catch
                {
                    // If it fails, then no worries. Step Templates currently don't have parameter type values that refer to other Ids.
                }
            }
        }

        /// <summary>
        /// Only the container's FeedId is rewritten. Every other container field stays unchanged.
        /// </summary>
        void ProcessActionContainer(object document)
        {
            if (document.GetType().IsAssignableTo<DeploymentActionContainerResource>() == false) return;
            var resource = (DeploymentActionContainerResource)document;
            resource.FeedId = TryObscureId(resource.FeedId);
        }

        /// <summary>
        /// Rewrites single tiny-type ID properties. This pass reads public instance properties
        /// straight from Type.GetProperties, not from the cached GetProperties list, so non-public
        /// and JsonIgnore properties are left out here.
        /// </summary>
        void ProcessTinyTypes(object document)
        {
            // TagCanonicalId and TagCanonicalIdOrName are not obscurable as they use the format tagset/tag
            if (document.GetType() == typeof(TagCanonicalId) || document.GetType() == typeof(TagCanonicalIdOrName))
            {
                return;
            }

            // IIdTinyType and IIdOrNameTinyType properties are handled in separate loops because
            // each casts the value to its own interface.
            foreach (var pi in document.GetType().GetProperties().Where(pi => typeof(IIdTinyType).IsAssignableFrom(pi.PropertyType)))
            {
                ProcessIdTinyType(document, pi);
            }

            foreach (var pi in document.GetType().GetProperties().Where(pi => typeof(IIdOrNameTinyType).IsAssignableFrom(pi.PropertyType)))
            {
                ProcessIdOrNameTinyType(document, pi);
            }
        }

        /// <summary>
        /// Handles strongly typed persistence IDs. Any ID that is not an IDatabaseId aborts the
        /// export with an exception. Otherwise the ID is turned into its legacy string, rewritten,
        /// and rebuilt with the same runtime type.
        /// </summary>
        void ProcessCompositeIds(object document)
        {
            foreach (var pi in document.GetType().GetProperties().Where(pi => pi.PropertyType.IsAssignableTo(typeof(IPersistenceTypedId))))
            {
                if (pi.GetValue(document) is IPersistenceTypedId persistenceId)
                {
                    if (persistenceId is not IDatabaseId)
                    {
                        throw new InvalidOperationException("Export of Git projects is not supported");
                    }

                    var stringId = TryObscureId(persistenceId.ToLegacyStringId());
                    // Requires the ID type to have a public constructor taking one string.
                    // Activator throws if it does not.
                    var obscureId = Activator.CreateInstance(persistenceId.GetType(), stringId);
                    if (pi.CanWrite)
                    {
                        pi.SetValue(document, obscureId);
                    }
                    else
                    {
                        // Read-only auto-properties are set through their compiler backing field.
                        // If no backing field is found, the value is left unchanged.
                        var backingField = pi.GetBackingField();
                        if (backingField != null)
                        {
                            backingField.SetValue(document, obscureId);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Rewrites only the top-level members of a JObject whose names end in "Id". Nested objects
        /// and arrays are copied as they are, and the property then receives a new JObject built
        /// from the dictionary.
        /// </summary>
        void ProcessJObjects(object document)
        {
            foreach (var pi in GetProperties(document).Where(x => x.PropertyType == typeof(JObject)))
            {
                if (pi.GetValue(document) is JObject value)
                {
                    // ToDictionary throws on duplicate names, and a parsed JObject keeps one value
                    // per name, so each key appears once.
                    var dict = value.Properties().Select(a => new { k = a.Name, v = a.Value }).ToDictionary(x => x.k, x => x.v);
                    foreach (var key in dict.Keys.ToArray())
                    {
                        // Ordinary EndsWith with no comparison argument, so "FeedId" matches and
                        // "feedid" does not.
                        if (key.EndsWith("Id"))
                        {
                            var id = dict[key].ToObject<string>();
                            var obscured = TryObscureId(id);
                            dict[key] = new JValue(obscured);
                        }
                    }

                    pi.SetValue(document, JObject.FromObject(dict));
                }
            }
        }

        /// <summary>
        /// Reads an IIdTinyType property, rewrites its string value, and creates a new tiny type of
        /// the property's declared type. A null value stays null.
        /// </summary>
        void ProcessIdTinyType(object document, PropertyInfo propertyInfo)
        {
            var tinyType = (IIdTinyType?)propertyInfo.GetValue(document);
            if (tinyType == null) return;
            var obscured = TryObscureId(tinyType.Value);
            // TinyType.Create takes the runtime type here, so the result is typed as dynamic and
            // is assigned through reflection.
            dynamic? obscuredValue = TinyType<string>.Create(propertyInfo.PropertyType, obscured);
            if (propertyInfo.CanWrite)
            {
                propertyInfo.SetValue(document, obscuredValue);
            }
            else
            {
                // Same fallback as for composite IDs: read-only properties are written through
                // their backing field when one can be found.
                var backingField = propertyInfo.GetBackingField();
                if (backingField != null)
                {
                    backingField.SetValue(document, obscuredValue);
                }
            }
        }

        /// <summary>
        /// Same steps as ProcessIdTinyType, applied to properties that may hold either an ID or a
        /// name. Name values do not match the ID patterns, so they come back unchanged.
        /// </summary>
        void ProcessIdOrNameTinyType(object document, PropertyInfo propertyInfo)
        {
            var tinyType = (IIdOrNameTinyType?)propertyInfo.GetValue(document);
            if (tinyType == null) return;
            var obscured = TryObscureId(tinyType.Value);
            dynamic? obscuredValue = TinyType<string>.Create(propertyInfo.PropertyType, obscured);
            if (propertyInfo.CanWrite)
            {
                propertyInfo.SetValue(document, obscuredValue);
            }
            else
            {
                var backingField = propertyInfo.GetBackingField();
                if (backingField != null)
                {
                    backingField.SetValue(document, obscuredValue);
                }
            }
        }

        /// <summary>
        /// Runs the tiny-type reference collection pass again for lifecycle phases, limited to the
        /// automatic and optional deployment-target properties.
        /// </summary>
        void ProcessLifecyclePhase(object document, ITaskLog taskLog)
        {
            if (document.GetType().IsAssignableTo<Phase>() == false)
                return;

            ProcessTinyTypeReferenceCollections(document, taskLog, p => p.Name == nameof(Phase.AutomaticDeploymentTargets) || p.Name == nameof(Phase.OptionalDeploymentTargets));
        }

        /// <summary>
        /// Covers deployment actions and exported action templates and their versions. It rewrites
        /// the channel and environment collections by property name, then the action's property
        /// dictionary, then the deploy-release primary package.
        /// </summary>
        void ProcessAction(object document, ITaskLog taskLog)
        {
            var actionResource = (document.GetType().IsAssignableTo<DeploymentAction>() ||
                                  document.GetType().IsAssignableTo<ActionTemplateExport>() ||
                                  document.GetType().IsAssignableTo<ActionTemplateVersionExport>());
            if (!actionResource)
            {
                return;
            }

            // These names are matched against properties of whichever of the three types is being
            // processed, so a type with different property names is skipped by this filter.
            var deploymentActionProperties = new[] { nameof(DeploymentAction.Channels), nameof(DeploymentAction.Environments), nameof(DeploymentAction.ExcludedEnvironments) };
            ProcessTinyTypeReferenceCollections(document, taskLog, p => deploymentActionProperties.Contains(p.Name));
            ProcessPropertiesDictionary(document);

            var action = document as DeploymentAction;
            if (action != null)
            {
                ProcessDeployReleaseAction(action.ActionType, action.Packages);
            }
            else
            {
                // An ActionTemplateExport or ActionTemplateVersionExport gets the deploy-release
                // step only if it implements IActionTemplate.
                var template = document as IActionTemplate;
                if (template != null)
                {
                    ProcessDeployReleaseAction(template.ActionType, template.Packages);
                }
            }
        }

        /// <summary>
        /// Only deploy-release actions are affected, and only the primary package's PackageId is
        /// passed through TryObscureId. Other packages are untouched.
        /// </summary>
        void ProcessDeployReleaseAction(string actionType, PackageReferenceCollection packages)
        {
            if (actionType != SpecialVariables.Action.DeployRelease.ActionTypeName)
            {
                return;
            }

            if (packages.PrimaryPackage != null)
            {
                packages.PrimaryPackage.PackageId = TryObscureId(packages.PrimaryPackage.PackageId);
            }
        }

        /// <summary>
        /// For every string-to-PropertyValue dictionary, keys ending in "Id" that do not end in an
        /// excluded suffix get their single value rewritten. Keys ending in "Ids" get each
        /// comma-separated element rewritten. Example: "A-1,B-2" is split into two parts, each
        /// checked against the ID patterns and joined back with commas.
        /// </summary>
        void ProcessPropertiesDictionary(object document)
        {
            foreach (var pi in GetProperties(document).Where(x => x.PropertyType.IsAssignableTo(typeof(IDictionary<string, PropertyValue>))))
            {
                var dictionary = (IDictionary<string, PropertyValue>)pi.GetValue(document)!;
                // The keys are copied first because entries are replaced while the loop runs.
                foreach (var key in dictionary.Keys.ToList())
                {
                    if (idPropertyNameRegex.IsMatch(key) && !idPropertiesToExclude.Any(p => key.EndsWith(p, StringComparison.OrdinalIgnoreCase)))
                    {
                        dictionary[key] = new PropertyValue(TryObscureId(dictionary[key].Value), false);
                    }
                    else if (idCollectionPropertyNameRegex.IsMatch(key))
                    {
                        // Split does not trim, so in "A-1, B-2" the second part keeps its leading
                        // space. Because the patterns are anchored, that part does not match and
                        // stays unchanged.
                        var unobscured = dictionary[key].Value.Split(",");
                        var obscured = unobscured.Select(TryObscureId);
                        dictionary[key] = new PropertyValue(string.Join(",", obscured), false);
                    }
                }
            }
        }

        void ProcessStringReferenceCollections(object document, ITaskLog taskLog, Func<PropertyInfo, bool>? propertyNameFilter = null)
        {
            //lets user compare a Space to a Space Universal Export (spaces migration testing)

            try
            {
                // By default this picks ReferenceCollection<string> properties whose names mark
                // them as ID or tag collections. A caller-supplied filter replaces that whole
                // test, including the type check, and the cast below then assumes the type.
                var properties = GetProperties(document).Where(propertyNameFilter ?? (p => (p.IsIdCollectionName() || p.IsTenantTagsCollectionName() || p.IsProjectTagsCollectionName() || p.IsEnvironmentTagsCollectionName()) && p.IsAStringReferenceCollection()));
                foreach (var property in properties)
                {
                    var items = (ReferenceCollection<string>)property.GetValue(document)!;
                    HandleStringReferenceCollection(items, property);
                }
            }
            catch (Exception ex)
            {
                taskLog.Error(ex, "Error processing ReferenceCollection " + document.GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Hands each tiny-type reference collection to the derived class. With no filter, every
        /// property that IsATinyTypeReferenceCollection reports is included, and the filters passed
        /// by ProcessAction and ProcessLifecyclePhase narrow this to named properties.
        /// </summary>
        void ProcessTinyTypeReferenceCollections(object document, ITaskLog taskLog, Func<PropertyInfo, bool>? propertyNameFilter = null)
        {
            try
            {
                // The value is passed on as object, possibly null, and the derived handler is
                // responsible for its element type.
                var properties = GetProperties(document).Where(propertyNameFilter ?? (p => p.IsATinyTypeReferenceCollection()));
                foreach (var property in properties)
                {
                    var items = property.GetValue(document);
                    HandleTinyTypeReferenceCollection(items!, property);
                }
            }
            catch (Exception ex)
            {
                taskLog.Error(ex, "Error processing TinyType ReferenceCollection " + document.GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Dictionary-shaped reference collections with ID-collection names are passed whole to the
        /// derived class, together with the owning document.
        /// </summary>
        void ProcessKeyedReferenceCollections(object document, ITaskLog taskLog)
        {
            //lets user compare a Space to a Space Universal Export (spaces migration testing)

            try
            {
                var properties = GetProperties(document).Where(p => p.IsIdCollectionName() && p.IsADictionaryReferenceCollection());
                foreach (var property in properties)
                {
                    var dictionary = (IDictionary)property.GetValue(document)!;
                    HandleKeyedReferenceCollection(document, dictionary, property);
                }
            }
            catch (Exception ex)
            {
                taskLog.Error(ex, "Error processing Keyed ReferenceCollection " + document.GetType().Name);
                throw;
            }
        }

        /// <summary>
        /// Returns a new collection, leaving the input unchanged. Each item's ToString is
        /// rewritten, then turned back into T in one of three ways: as a string directly, through
        /// TinyType.Create for ID tiny types, or through a constructor of T that takes one string.
        /// </summary>
        public ReferenceCollection<T> RewriteGenericReferenceCollection<T>(ReferenceCollection<T> items) where T : class
        {
            var result = new ReferenceCollection<T>();
            foreach (var item in items)
            {
                if (typeof(T) == typeof(string))
                {
                    result.Add(TryObscureId(item.ToString()!) as T);
                }
                else if (typeof(IIdTinyType).IsAssignableFrom(typeof(T)) || typeof(IIdOrNameTinyType).IsAssignableFrom(typeof(T)))
                {
                    var obscureId = TryObscureId(item.ToString()!);
                    dynamic obscuredValue = TinyType<string>.Create(typeof(T), obscureId);
                    result.Add(obscuredValue);
                }
                else
                {
                    // Activator throws if T has no public single-string constructor.
                    var obscureId = (T)Activator.CreateInstance(typeof(T), TryObscureId(item.ToString()!))!;
                    result.Add(obscureId);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a new untyped collection with every element passed through TryObscureId. The
        /// input is not modified.
        /// </summary>
        public ReferenceCollection TryObscureReferenceCollection(ReferenceCollection items)
        {
            return new ReferenceCollection(items.Select(TryObscureId));
        }

        /// <summary>
        /// Typed overload. Each element keeps its tiny-type class through the generic TryObscureId
        /// overload.
        /// </summary>
        public ReferenceCollection<TId> TryObscureReferenceCollection<TId>(ReferenceCollection<TId> items) where TId : CaseInsensitiveStringTinyType
        {
            return new ReferenceCollection<TId>(items.Select(TryObscureId));
        }

        /// <summary>
        /// By default selects string properties whose names end in "Id" under an ordinal
        /// comparison. Each value, including null, goes to HandleProperty, which decides whether
        /// and how to rewrite it.
        /// </summary>
        void ProcessProperties(object document, Func<PropertyInfo, bool>? propertyNameFilter = null)
        {
            //lets user compare a Space to a Space Universal Export (spaces migration testing) - via Id suffix compare.

            foreach (var property in GetProperties(document).Where(p => (propertyNameFilter ?? (p => p.Name.EndsWith("Id", StringComparison.Ordinal))).Invoke(p) && p.PropertyType == typeof(string)))
            {
                var propertyValue = property.GetValue(document)?.ToString();
                HandleProperty(document, propertyValue, property);
            }
        }

        /// <summary>
        /// Derived classes decide what each hook writes back. The base class only finds the targets
        /// and supplies TryObscureId, UnobscureId and MakeNonExistingId.
        /// </summary>
        protected abstract void HandleProperty(object document, string? value, PropertyInfo idProperty);
        protected abstract void HandleStringReferenceCollection(ReferenceCollection<string> items, PropertyInfo referenceCollectionProperty);
        protected abstract void HandleTinyTypeReferenceCollection(object items, PropertyInfo referenceCollectionProperty);
        protected abstract void HandleKeyedReferenceCollection(object document, IDictionary dictionary, PropertyInfo dictionaryReferenceCollectionProperty);

        /// <summary>
        /// Returns the public and non-public instance properties of the object's runtime type.
        /// Properties marked JsonIgnore and indexers are left out, so the passes only see data that
        /// would be serialised.
        /// </summary>
        protected PropertyInfo[] GetProperties(object item)
        {
            // Cache hits skip reflection entirely, so the set of properties for a type is fixed
            // after its first lookup.
            if (propertiesCache.ContainsKey(item.GetType()))
            {
                return propertiesCache[item.GetType()];
            }

            var properties = item.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetProperty)
                .Where(p => p.GetCustomAttribute(typeof(JsonIgnoreAttribute)) == null && p.GetIndexParameters().Length == 0)
                .ToArray();
            propertiesCache[item.GetType()] = properties;
            return properties;
        }

        /// <summary>
        /// Central ID test. Null or whitespace comes back as is. A whole-value ID match gets "-"
        /// plus WellKnownIdSuffix appended. A tag value is split on "/", and only the parts that
        /// match idRegex alone get the suffix. Anything else comes back unchanged.
        /// </summary>
        protected string? TryObscureId(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            if (idRegex.IsMatch(value))
            {
                return value + "-" + WellKnownIdSuffix;
            }

            if (tagRegex.IsMatch(value))
            {
                // The left side of a tag value is bare type-name text with no "-part", so idRegex
                // does not match it and it keeps its form. Only the tag ID on the right is
                // suffixed.
                var parts = value.Split('/');
                return string.Join("/", parts.Select(part => idRegex.IsMatch(part) ? part + "-" + WellKnownIdSuffix : part));
            }

            return value;
        }

        /// <summary>
        /// Null stays null. Otherwise a new instance of the same tiny-type class is built around
        /// the rewritten string.
        /// </summary>
        protected TId TryObscureId<TId>(TId value) where TId : CaseInsensitiveStringTinyType
        {
            if (value == null) return null;
            return TinyType<string>.Create<TId>(TryObscureId(value.Value));
        }

        /// <summary>
        /// Removes every "-" plus WellKnownIdSuffix occurrence, not only a trailing one. This also
        /// reverses the per-part rewrite of tag values, for example "left/tag-suffixed" back to
        /// "left/tag".
        /// </summary>
        public static string? UnobscureId(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            // Values that never carried the suffix come back with their content unchanged.
            return value.Replace($"-{WellKnownIdSuffix}", string.Empty);
        }

        /// <summary>
        /// Produces an ID that matches no real document. Any well-known suffix is removed first, so
        /// "X-1" plus the well-known suffix becomes "X-1-" plus NonExistingIdSuffix, with only one
        /// suffix. Unlike TryObscureId, it appends the suffix to any non-blank value, whether or
        /// not it looks like an ID.
        /// </summary>
        public static string? MakeNonExistingId(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            return UnobscureId(value) + "-" + NonExistingIdSuffix;
        }

    }
}
