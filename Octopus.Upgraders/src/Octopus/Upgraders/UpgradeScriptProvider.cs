/*
 * Finds upgrade scripts by reflection among the top-level concrete types of one namespace, by
 * default in this class's own assembly. Direct UpgradeScript subclasses are used as they are. Step
 * and action JSON upgraders are wrapped into one script per process kind that their Affects flags
 * select. Every instance is built in a fresh Autofac container that holds only the whitelisted
 * dependencies. The combined scripts are sorted by name ignoring case and served both through
 * GetScripts and to DbUp through IScriptProvider, while the fast-init SQL comes from an embedded
 * resource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Autofac;
using Autofac.Builder;
using DbUp.Engine;
using DbUp.Engine.Transactions;
using Octopus.Upgraders.CommonUpgraders.Actions;
using Octopus.Upgraders.CommonUpgraders.Actions.Wrappers;
using Octopus.Upgraders.CommonUpgraders.Steps;
using Octopus.Upgraders.CommonUpgraders.Steps.Wrappers;

namespace Octopus.Upgraders;

public interface IUpgradeScriptProvider : IScriptProvider
{
    IEnumerable<UpgradeScript> GetScripts();

    /// <summary>
    /// Default interface implementation that returns null; UpgradeScriptProvider supplies its own
    /// public method, which takes its place.
    /// </summary>
    string GetFastInitScript() => null;
}

public class UpgradeScriptProvider : IUpgradeScriptProvider
{
    readonly Assembly assembly;
    readonly string scriptNamespace;
    readonly DatabaseUpgradeScriptDependencies dependencies;

    /// <summary>
    /// Action upgraders must implement one of these child interfaces; a type that implements only
    /// IActionJsonUpgrader is rejected in WrapActionUpgrader.
    /// </summary>
    static readonly HashSet<Type> AllowedActionJsonUpgraderInterfaces = new HashSet<Type>
    {
        typeof(IGeneralActionJsonUpgrader),
        typeof(ISpecificActionJsonUpgrader)
    };

    public UpgradeScriptProvider(DatabaseUpgradeScriptDependencies dependencies) : this(dependencies, "Octopus.Upgraders.UpgradeScripts")
    {
    }

    protected UpgradeScriptProvider(Assembly assembly, string scriptNamespace,
        DatabaseUpgradeScriptDependencies dependencies)
    {
        this.assembly = assembly;
        this.scriptNamespace = scriptNamespace;
        this.dependencies = dependencies;
    }

    public UpgradeScriptProvider(DatabaseUpgradeScriptDependencies dependencies, string scriptNamespace)
        : this(typeof(UpgradeScriptProvider).Assembly, scriptNamespace, dependencies)
    {
    }

    /// <summary>
    /// Only the type scan runs eagerly; creating instances and checking Affects happen when the
    /// result is enumerated, and each enumeration builds new instances. For example, a step
    /// upgrader whose Affects has both DeploymentProcess and RunbookProcess contributes two
    /// scripts.
    /// </summary>
    public IEnumerable<UpgradeScript> GetScripts()
    {
        var upgradeScriptTypes = assembly.GetTypes()
            .Where(t => t.Namespace == scriptNamespace)
            .ToArray();

        var rawSqlAndCommandScripts = upgradeScriptTypes
            .Where(IsIntendedImplementationFor<UpgradeScript>)
            .Select(CreateInstance<UpgradeScript>);

        var stepWrappedScripts = WrapStepUpgraders(upgradeScriptTypes);

        var actionWrappedScripts = WrapActionUpgraders(upgradeScriptTypes);

        return rawSqlAndCommandScripts
            .Concat(stepWrappedScripts)
            .Concat(actionWrappedScripts)
            .OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase);
    }

    public string GetFastInitScript()
    {
        var fastInitScriptName = "Octopus.Upgraders.FastInit.octopus-init-db.sql";
        // Manifest resource names are matched exactly, so moving or renaming the embedded file
        // makes this throw.
        var fastInitScriptStream = assembly.GetManifestResourceStream(fastInitScriptName);
        if (fastInitScriptStream == null)
            throw new Exception($"Could not find FastInit script at {fastInitScriptName}");

        using var sr = new StreamReader(fastInitScriptStream, Encoding.UTF8);
        return sr.ReadToEnd();
    }

    IEnumerable<UpgradeScript> WrapStepUpgraders(IEnumerable<Type> upgradeScriptTypes)
    {
        return upgradeScriptTypes
            .Where(IsIntendedImplementationFor<IStepJsonUpgrader>)
            .SelectMany(WrapStepUpgrader);
    }

    IEnumerable<UpgradeScript> WrapStepUpgrader(Type stepUpgraderType)
    {
        // This instance is used only to read Affects; each wrapper gets its own freshly resolved
        // instance, so wrappers never share upgrader state.
        var stepJsonUpgrader = CreateInstance<IStepJsonUpgrader>(stepUpgraderType);

        if (stepJsonUpgrader.Affects == AffectsStepsIn.NotInitialized)
            throw new Exception($"'{stepUpgraderType.Name}' has an invalid 'Affects' value");

        // These are separate checks rather than else-if, so every flag that is present yields its
        // own wrapper.
        if (stepJsonUpgrader.Affects.HasFlag(AffectsStepsIn.DeploymentProcess))
            yield return new DeploymentProcessStepUpgraderWrapperScript(CreateInstance<IStepJsonUpgrader>(stepUpgraderType));

        if (stepJsonUpgrader.Affects.HasFlag(AffectsStepsIn.RunbookProcess))
            yield return new RunbookStepUpgraderWrapperScript(CreateInstance<IStepJsonUpgrader>(stepUpgraderType));
    }

    IEnumerable<UpgradeScript> WrapActionUpgraders(IEnumerable<Type> upgradeScriptTypes)
    {
        return upgradeScriptTypes
            .Where(IsIntendedImplementationFor<IActionJsonUpgrader>)
            .SelectMany(WrapActionUpgrader);
    }

    IEnumerable<UpgradeScript> WrapActionUpgrader(Type actionUpgraderType)
    {
        // Resolution happens before the checks below, so a missing dependency surfaces as
        // UpgradeScriptResolutionException even for a type that would fail them.
        var actionJsonUpgrader = CreateInstance<IActionJsonUpgrader>(actionUpgraderType);

        if (actionJsonUpgrader.Affects == AffectsActionsIn.NotInitialized)
            throw new Exception($"'{actionUpgraderType.Name}' has an invalid 'Affects' value");

        if (!IsValidActionJsonUpgraderType(actionUpgraderType))
            throw new Exception($"'{actionUpgraderType.Name}' can't implement IActionJsonUpgrader directly. Please implement its children instead");

        if (actionJsonUpgrader.Affects.HasFlag(AffectsActionsIn.DeploymentProcess))
            yield return new DeploymentProcessActionUpgraderWrapperScript(CreateInstance<IActionJsonUpgrader>(actionUpgraderType));

        if (actionJsonUpgrader.Affects.HasFlag(AffectsActionsIn.RunbookProcess))
            yield return new RunbookProcessActionUpgraderWrapperScript(CreateInstance<IActionJsonUpgrader>(actionUpgraderType));

        if (actionJsonUpgrader.Affects.HasFlag(AffectsActionsIn.ActionTemplate))
            yield return new ActionTemplateActionUpgraderWrapperScript(CreateInstance<IActionJsonUpgrader>(actionUpgraderType));

        if (actionJsonUpgrader.Affects.HasFlag(AffectsActionsIn.ActionTemplateVersion))
            yield return new ActionTemplateVersionActionUpgraderWrapperScript(CreateInstance<IActionJsonUpgrader>(actionUpgraderType));
    }

    /// <summary>
    /// The connection manager is ignored; DbUp receives the same sorted list as GetScripts.
    /// </summary>
    IEnumerable<SqlScript> IScriptProvider.GetScripts(IConnectionManager connectionManager)
    {
        return GetScripts();
    }

    /// <summary>
    /// GetInterfaces includes inherited interfaces, so a type qualifies if it or any base type
    /// implements one of the allowed ones.
    /// </summary>
    internal static bool IsValidActionJsonUpgraderType(Type actionUpgraderType)
        => actionUpgraderType.GetInterfaces().Any(AllowedActionJsonUpgraderInterfaces.Contains);

    /// <summary>
    /// Nested types are skipped even when they implement T, as are interfaces and abstract classes,
    /// which can't be constructed.
    /// </summary>
    static bool IsIntendedImplementationFor<T>(Type candidateType) =>
           !candidateType.IsInterface
        && !candidateType.IsAbstract
        && !candidateType.IsNested
        && typeof(T).IsAssignableFrom(candidateType);

    /// <summary>
    /// Registers the type only as T, so it resolves through that service alone. A constructor
    /// parameter outside the whitelisted dependencies raises DependencyResolutionException, which
    /// is rethrown with the script type named.
    /// </summary>
    T CreateInstance<T>(Type type)
    {
        var containerBuilder = new ContainerBuilder();
        dependencies.AddToContainer(containerBuilder);

        containerBuilder.RegisterType(type).As<T>();

        using var upgradeScriptContainer = containerBuilder.Build(ContainerBuildOptions.None);
        using var upgradeScriptScope = upgradeScriptContainer.BeginRootLifetimeScope();
        try
        {
            return upgradeScriptScope.Resolve<T>();
        }
        catch (Autofac.Core.DependencyResolutionException e)
        {
            throw new UpgradeScriptResolutionException(type, e);
        }
    }
}
