using System.Linq;
using FluentValidation.Results;

namespace Octopus.Core.Model.Exceptions
{
    /// <summary>A command refused because what it names does not pass validation; the message lists each failure.</summary>
    public class DomainValidationException(ValidationResult validationResult)
        : DomainException(string.Join(" ", validationResult.Errors.Select(e => e.ErrorMessage)))
    {
        public ValidationResult ValidationResult { get; } = validationResult;
    }
}
