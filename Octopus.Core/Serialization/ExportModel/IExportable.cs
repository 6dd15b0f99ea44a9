namespace Octopus.Core.Serialization.ExportModel;

/// <summary>A document that is written to exports in another shape than it is stored.</summary>
public interface IExportable
{
    object Export();
}
