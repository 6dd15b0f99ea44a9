using FluentValidation;

namespace Octopus.Core.Validation;

/// <summary>Validates a document before it is written to the store.</summary>
public interface IDocumentValidator<in TDocument> : IValidator<TDocument>
{
}
