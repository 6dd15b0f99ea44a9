namespace Octopus.Server.Extensibility.Extensions.Infrastructure.Configuration
{
    /// <summary>
    /// Ties an extension's settings document to the type of its JSON column.
    /// </summary>
    public interface IExtensionConfigurationDocumentMapping<TDocument, TJsonColumn>
        where TDocument : ExtensionConfigurationDocument
        where TJsonColumn : ExtensionConfigurationJsonColumn
    {
    }
}
