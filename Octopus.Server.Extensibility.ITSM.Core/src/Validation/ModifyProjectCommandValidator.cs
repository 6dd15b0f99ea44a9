/*
 * Validates a project command by passing each extension setting's values to every validator
 * registered for that extension id, and adds each returned failure to the FluentValidation
 * context.
 */
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using Newtonsoft.Json.Linq;
using Octopus.Server.Extensibility.HostServices.Infrastructure;
using Octopus.Server.MessageContracts.Features.Projects;

namespace Octopus.Server.Extensibility.ITSM.Core.Validation;

public class ModifyProjectCommandValidator : AbstractValidator<ModifyProjectCommand>
{
    public ModifyProjectCommandValidator(IEnumerable<IProjectExtensionSettingsValidator> validators)
    {
        // Grouping allows several validators per extension id, and all of them run. Repeated ids
        // do not cause a duplicate-key error.
        var validatorsMap = validators.GroupBy(k => k.ExtensionId).ToDictionary(k => k.Key, v => v.ToList());
        RuleFor(m => m).Custom((project, context) =>
        {
            foreach (var definedExtensionSetting in project.ExtensionSettings)
            {
                // A setting whose extension id has no registered validator is skipped without any
                // failure.
                if (validatorsMap.TryGetValue(definedExtensionSetting.ExtensionId, out var matchedValidators))
                {
                    foreach (var matchedValidator in matchedValidators)
                    {
                        // Values that are not a JToken, including null, are not validated.
                        if (definedExtensionSetting.Values is JToken values)
                        {
                            matchedValidator.Validate(values).ForEach(context.AddFailure);
                        }
                    }
                }
            }
        });
    }
}
