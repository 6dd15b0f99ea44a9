/*
 * Validates the settings of a raw-YAML Kubernetes deployment action by registering
 * FluentValidation rules that apply only when the action type matches. Inline YAML is parsed into
 * resources, and each resource must carry a non-blank string kind and a non-blank string
 * metadata.name. File-based sources (package, external Git and project Git) instead get two rules:
 * the file-name property must be set, and every path listed in it must be relative and free of '.'
 * or '..' segments. External Git sources must also have exactly one Git dependency, and that
 * dependency must be marked primary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FluentValidation;
using Octopus.Variables;
using Octopus.Server.Extensibility.HostServices.Model;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.ActionHandlers.Validation;

namespace Octopus.Kubernetes.Validation;

class KubernetesDeployRawYamlActionValidator : KubernetesDeploymentActionValidator
{
    public const string CustomResourceInvalidYamlErrorMessage =
        "The provided YAML is not formatted correctly, or is missing a 'kind' or 'metadata.name' field.";

    public const string CustomResourceFileNameNotSetErrorMessage =
        "The path to your YAML file(s) must be specified.";

    public const string CustomResourceFileNameInvalidPathErrorMessage =
        "The path to your YAML file(s) cannot stem from a root directory or use '.' or '..' directories.";

    /// <summary>
    /// A path is rejected if it matches either pattern. The first catches a drive letter followed
    /// by a slash, a backslash or the end of the string, e.g. 'C:\k8s' or 'C:'. The second catches
    /// a leading separator such as '/etc/app.yaml'. It also catches a '.' or '..' segment followed
    /// by a separator, at the start or after another separator, e.g. './app.yaml' or
    /// 'k8s/../app.yaml'.
    /// </summary>
    readonly string[] invalidFilePathRegexes = { @"^[A-Za-z]:(\\|/|$)", @"(^|(^|\\|/)[.][.]?)(\\|/)" };

    public override void AddDeploymentValidationRule(AbstractValidator<DeploymentActionValidationContext> validator)
    {
        // Every rule below is registered inside this condition, so actions of any other type skip
        // all checks in this validator.
        validator.When(ctx => ctx.ActionType == "Octopus.KubernetesDeployRawYaml", () =>
        {
            // The whole properties dictionary is the subject so that BuildCustomResource can read
            // the YAML text, and errors are reported against the YAML property name. The rule runs
            // only when that property is present, is not blank and contains no '#{'.
            validator.RuleFor(ctx => ctx.Properties).Must(a =>
                    {
                        try
                        {
                            // All returns true for an empty sequence, so this passes when no
                            // resources are produced. Otherwise every resource must pass the
                            // checks below, and the first failing resource stops the scan.
                            return
                                BuildCustomResource(a)
                                    .All(r =>
                                    {
                                        if (!r.TryGetValue("kind", out var kind))
                                        {
                                            return false;
                                        }

                                        // Only a string kind counts, so a kind parsed as a number,
                                        // list or map fails here even though ToString would give
                                        // text.
                                        if (kind is not string)
                                        {
                                            return false;
                                        }

                                        if (string.IsNullOrWhiteSpace(kind.ToString()))
                                        {
                                            return false;
                                        }

                                        if (!r.TryGetValue("metadata", out var metadata))
                                        {
                                            return false;
                                        }

                                        // metadata must be a Dictionary<object, object>; any other
                                        // shape, including a null value or a scalar, fails here.
                                        if (metadata is not Dictionary<object, object> objectMetadata)
                                        {
                                            return false;
                                        }

                                        if (!objectMetadata.TryGetValue("name", out var name))
                                        {
                                            return false;
                                        }

                                        if (name is not string)
                                        {
                                            return false;
                                        }

                                        if (string.IsNullOrWhiteSpace(name.ToString()))
                                        {
                                            return false;
                                        }

                                        return true;
                                    });
                        }
                        catch
                        {
                            // If we couldn't deserialize the CRD YAML, its invalid
                            return false;
                        }
                    })
                    .OverridePropertyName(KnownVariables.Action.KubernetesContainers.CustomResourceYaml)
                    .WithMessage(CustomResourceInvalidYamlErrorMessage)
                    .When(ctx => ctx.Properties.TryGetValue(KnownVariables.Action.KubernetesContainers.CustomResourceYaml, out var crYaml) && !string.IsNullOrWhiteSpace(crYaml) && !crYaml.Contains("#{"));

            // Package-sourced YAML needs only the file-name rules.
            validator.When(ctx => ctx.Properties.TryGetValue(Variables.KnownVariables.Action.Script.ScriptSource, out var scriptSource) && scriptSource == KnownVariableValues.Action.Script.ScriptSource.Package, () =>
            {
                ValidateCustomResourcesFileName(validator);
            });

            // A Git source with no GitRepository.Source property is treated the same as
            // 'External'.
            validator.When(ctx => ctx.Properties.TryGetValue(Variables.KnownVariables.Action.Script.ScriptSource, out var scriptSource) &&
                                  scriptSource == KnownVariableValues.Action.Script.ScriptSource.GitRepository &&
                                  (!ctx.Properties.ContainsKey(Variables.KnownVariables.Action.GitRepository.Source) || ctx.Properties[Variables.KnownVariables.Action.GitRepository.Source] == "External"), () =>
            {
                // The subject is the whole context because the check reads GitDependencies; it
                // fails when no dependency is marked primary.
                validator.RuleFor(ctx => ctx)
                    .Must(ctx => GetPrimaryGitReference(ctx) != null)
                    .WithMessage("Git details must be provided when using a Git repository YAML source.");
                // Together with the rule above, passing needs exactly one dependency, and that
                // dependency must be primary.
                validator.RuleFor(ctx => ctx.GitDependencies)
                    .Must(deps => deps.Count == 1)
                    .WithMessage("Only one Git dependency should be specified when using a Git repository YAML source.");
                ValidateCustomResourcesFileName(validator);
            });
            
            // Project-sourced Git YAML gets only the file-name rules, with no Git dependency
            // checks.
            validator.When(ctx => ctx.Properties.TryGetValue(Variables.KnownVariables.Action.Script.ScriptSource, out var scriptSource) &&
                                  scriptSource == KnownVariableValues.Action.Script.ScriptSource.GitRepository &&
                                  ctx.Properties.TryGetValue(Variables.KnownVariables.Action.GitRepository.Source, out var gitRepoSource) &&
                                  gitRepoSource == "Project", () =>
            {
                ValidateCustomResourcesFileName(validator);
            });            
        });
    }

    /// <summary>
    /// Returns null when no dependency is flagged primary, which is the case the rule above tests
    /// for.
    /// </summary>
    GitDependency GetPrimaryGitReference(DeploymentActionValidationContext ctx)
    {
        return ctx.GitDependencies.FirstOrDefault(d => d.IsPrimaryDependency);
    }

    /// <summary>
    /// Registers two separate rules under the same property name. A blank value yields only the
    /// 'not set' message because the path rule treats blank as valid.
    /// </summary>
    void ValidateCustomResourcesFileName(AbstractValidator<DeploymentActionValidationContext> validator)
    {
        validator.RuleFor(ctx => ctx.Properties)
            .Must(CustomResourcesFileNameIsNotEmptyOrWhitespace)
            .OverridePropertyName(KnownVariables.Action.KubernetesContainers.CustomResourceYamlFileName)
            .WithMessage(CustomResourceFileNameNotSetErrorMessage);

        validator.RuleFor(ctx => ctx.Properties)
            .Must(CustomResourcesFilePathsAreValid)
            .OverridePropertyName(KnownVariables.Action.KubernetesContainers.CustomResourceYamlFileName)
            .WithMessage(CustomResourceFileNameInvalidPathErrorMessage);

    }

    bool CustomResourcesFileNameIsNotEmptyOrWhitespace(IReadOnlyDictionary<string, string> variables)
    {
        return variables.TryGetValue(KnownVariables.Action.KubernetesContainers.CustomResourceYamlFileName, out var customResourceYamlFileName) &&
               !string.IsNullOrWhiteSpace(customResourceYamlFileName);
    }

    bool CustomResourcesFilePathsAreValid(IReadOnlyDictionary<string, string> variables)
    {
        // Missing or blank values pass here, so only the not-empty rule reports them and one
        // problem produces one message.
        if (!variables.TryGetValue(KnownVariables.Action.KubernetesContainers.CustomResourceYamlFileName,
                out var customResourceYamlFileName) || string.IsNullOrWhiteSpace(customResourceYamlFileName))
        {
            return true;
        }

        // The property may hold several paths, one per line. For example,
        // "k8s/app.yaml\r\n../db.yaml" gives two paths, and the second fails on the '..' pattern.
        var filePaths = SplitByNewLinesAndRemoveEmpty(customResourceYamlFileName);
        if (filePaths is null)
        {
            return false;
        }

        // The paths are valid only if none of them matches any pattern. Regex.IsMatch finds a
        // match anywhere in the path, not only across the whole string.
        return !filePaths.Any(p => invalidFilePathRegexes.Any(r => Regex.IsMatch(p, r)));
    }

    /// <summary>
    /// Splitting on '\r' and '\n' separately leaves an empty piece between the two characters of a
    /// CRLF, which RemoveEmptyEntries drops. TrimEntries trims surrounding spaces before the empty
    /// check, so whitespace-only lines are dropped too.
    /// </summary>
    static string[] SplitByNewLinesAndRemoveEmpty(string str) => str.Split(new[] { '\r', '\n'}, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
}
