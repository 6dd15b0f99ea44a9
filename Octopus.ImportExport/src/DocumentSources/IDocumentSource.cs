namespace Octopus.ImportExport.DocumentSources
{
    /// <summary>Marks the classes that export and import one kind of document.</summary>
    public interface IDocumentSource
    {
    }
}
