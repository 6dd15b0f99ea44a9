/*
 * Describes an imported document by its name, CLR type, source id and source space.
 */
using System;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Migrator.Core.ImportProcess
{
    public interface IImportedDocumentMetadata
    {
        string Name { get; }
        Type DocumentType { get; }
        string SourceId { get; }
        SpaceId SourceSpaceId { get; }
    }
}
