/*
 * Registers FluentValidation rules for actions whose ActionType is "Octopus.HelmChartUpgrade".
 * Where the chart comes from is read from the ScriptSource property: a package source needs a
 * primary package and, when any package uses deferred selection, a package parameter name; an
 * external Git source needs a primary Git dependency; the project Git source forbids one.
 * Separately, a package matching the name HelmExe requires a custom Helm executable filename. The
 * private predicates only read the context's Properties, Packages and GitDependencies.
 */
using System.Linq;
using FluentValidation;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;
using Octopus.Variables;
using ScriptSourceOptions = Octopus.Server.Extensibility.Sashimi.Server.Contracts.KnownVariableValues.Action.Script.ScriptSource;

namespace Octopus.Kubernetes.Validation
{
    class HelmChartUpgradeActionValidator : IDeploymentActionValidator
    {
        public void AddDeploymentValidationRule(AbstractValidator<DeploymentActionValidationContext> validator)
        {
            // The outer When makes every nested rule apply only to this action type; other action
            // types get none of these checks.
            validator.When(ctx => ctx.ActionType == "Octopus.HelmChartUpgrade",
                () => {
                    // Example: with no ScriptSource property the action counts as using a package
                    // source, so an empty Packages list fails with "Please provide the chart
                    // package."
                    validator.RuleFor(ctx => ctx.Packages)
                             .Must(packages => packages.Any(reference => reference.IsPrimaryPackage))
                             .WithMessage("Please provide the chart package.")
                             .When(UsingPackageSource);

                    validator.When(ctx => UsingPackageSource(ctx) && ctx.Packages
                        .Any(p => IsDeferredSelectionMode(p.Properties)),
                        () =>
                        {
                            // Any package with a non-blank PackageParameterName satisfies this,
                            // not necessarily the one in deferred selection mode.
                            validator.RuleFor(ctx => ctx.Packages)
                                     .Must(packages => packages.Any(p => p.Properties != null && p.Properties.TryGetValue("PackageParameterName", out var paramName) && !string.IsNullOrWhiteSpace(paramName)))
                                     .WithMessage("Please provide the chart package parameter.");
                        });


                    validator.When(UsingExternalGitRepositorySource,
                        () => {
                            validator.RuleFor(ctx => ctx)
                                     .Must(ctx => GetPrimaryGitReference(ctx) != null)
                                     .WithMessage("Git details must be provided when using an external Git repository source.");
                    });

                    validator.When(UsingProjectGitRepositorySource,
                        () => {
                            validator.RuleFor(ctx => ctx.GitDependencies)
                                     .Must(deps => !deps.Any(gd => gd.IsPrimaryDependency))
                                     .WithMessage("Primary Git repository details cannot be specified when using the project Git repository source.");
                    });

                    // OverridePropertyName attributes the failure to the property key instead of
                    // to Properties; this rule runs whatever the script source.
                    validator.RuleFor(ctx => ctx.Properties)
                             .Must(p => p.TryGetValue("Octopus.Action.Helm.CustomHelmExecutable", out var value) && !string.IsNullOrWhiteSpace(value))
                             .OverridePropertyName("Octopus.Action.Helm.CustomHelmExecutable")
                             .WithMessage("A filename must be specified when using Helm from a package.")
                             .When(ctx => ctx.Packages.Any(p => p.NameMatches("HelmExe")));
            });
        }

        private bool UsingPackageSource(DeploymentActionValidationContext ctx)
        {
            // A missing ScriptSource counts as a package source.
            return !ctx.Properties.TryGetValue(KnownVariables.Action.Script.ScriptSource, out var scriptSource) || scriptSource == ScriptSourceOptions.Package;
        }

        private bool UsingExternalGitRepositorySource(DeploymentActionValidationContext ctx)
        {
            // A missing GitRepository.Source counts as External, so a Git source with no Source
            // key lands here and never in UsingProjectGitRepositorySource, which needs an explicit
            // "Project".
            return ctx.Properties.TryGetValue(KnownVariables.Action.Script.ScriptSource, out var scriptSource) && scriptSource == ScriptSourceOptions.GitRepository &&
                   (!ctx.Properties.ContainsKey(KnownVariables.Action.GitRepository.Source) || ctx.Properties[KnownVariables.Action.GitRepository.Source] == "External");
        }

        private bool UsingProjectGitRepositorySource(DeploymentActionValidationContext ctx)
        {
            return ctx.Properties.TryGetValue(KnownVariables.Action.Script.ScriptSource, out var scriptSource) && scriptSource == ScriptSourceOptions.GitRepository &&
                   ctx.Properties.TryGetValue(KnownVariables.Action.GitRepository.Source, out var gitRepositorySource) && gitRepositorySource == "Project";
        }

        private Octopus.Server.Extensibility.HostServices.Model.GitDependency GetPrimaryGitReference(DeploymentActionValidationContext ctx)
        {
            // Returns the first dependency flagged primary, or null when there is none, which
            // fails the external Git rule.
            return ctx.GitDependencies.FirstOrDefault(d => d.IsPrimaryDependency);
        }

        static bool IsDeferredSelectionMode(System.Collections.Generic.IDictionary<string, string> properties)
        {
            // An absent key means not deferred; the match is case-sensitive, so "Deferred" does
            // not count.
            if (!properties.TryGetValue("SelectionMode", out var selectionMode)) return false;
            return selectionMode == "deferred";
        }
    }
}
