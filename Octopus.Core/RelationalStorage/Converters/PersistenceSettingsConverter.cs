using Octopus.Core.Model.Projects;

namespace Octopus.Core.RelationalStorage.Converters;

/// <summary>Reads a project's stored persistence settings as the concrete type their Type names.</summary>
public class PersistenceSettingsConverter() : DiscriminatedTypeConverter<PersistenceSettings>("Type");
