using Octopus.Data.Model;

namespace Octopus.Core.Model.Projects;

public static class DocumentIdExtensionMethods
{
    /// <summary>The document takes the id given (an import keys it in the target space).</summary>
    public static void WithId<TDocument, TKey>(this TDocument document, TKey id) where TDocument : IId<TKey>
        => document!.GetType().GetProperty(nameof(IId<TKey>.Id))!.SetValue(document, id);

    public static void WithId<TKey>(this IId<TKey> document, TKey id)
        => document.GetType().GetProperty(nameof(IId<TKey>.Id))!.SetValue(document, id);
}
