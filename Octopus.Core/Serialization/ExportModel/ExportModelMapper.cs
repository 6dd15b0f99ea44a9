using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.Users;
using Octopus.Server.MessageContracts.Features.Teams;

namespace Octopus.Core.Serialization.ExportModel;

/// <summary>
/// The document types that an export writes through an export model of their own, and how each
/// is turned into it and back. A type with no export model is written as it is stored.
/// </summary>
public static class ExportModelMapper
{
    static readonly Dictionary<Type, (Type ExportModelType, Func<object, object> Export, Func<object, object> Import)> Mappings = new()
    {
        [typeof(Team)] = (typeof(TeamExport), team => ((Team)team).Export(),
            export => export is TeamExport team ? new ConfigurableTeam(team.SpaceId, new TeamId(team.Id), team.Name, team.Slug, team.Description) : throw new ArgumentException(export.GetType().Name))
    };

    public static Type? GetExportModelType(Type documentType)
        => Mappings.TryGetValue(documentType, out var mapping) ? mapping.ExportModelType : null;

    /// <summary>The document type whose export model the given type is; null when it is none.</summary>
    public static Type? GetEntityType(Type exportModelType)
        => Mappings.Where(m => m.Value.ExportModelType == exportModelType).Select(m => (Type?)m.Key).FirstOrDefault();

    public static object Export(object document) => Mappings[document.GetType()].Export(document);

    public static object Import(object exportModel) => Mappings.Values.First(m => m.ExportModelType == exportModel.GetType()).Import(exportModel);
}
