using FluentValidation;

namespace Octopus.Core.Validation;

/// <summary>The validator of a document type that has no rules of its own: every document passes.</summary>
public class DocumentValidator<TDocument> : AbstractValidator<TDocument>, IDocumentValidator<TDocument>
{
}
