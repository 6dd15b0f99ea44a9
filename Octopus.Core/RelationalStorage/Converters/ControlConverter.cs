using Octopus.Core.Model.Forms;

namespace Octopus.Core.RelationalStorage.Converters;

/// <summary>Reads a stored Control as the concrete type its Type names.</summary>
public class ControlConverter() : DiscriminatedTypeConverter<Control>("Type");
