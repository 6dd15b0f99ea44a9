namespace Octopus.Server.MessageContracts.Features.TagSets;

/// <summary>How a tag set's tags are chosen: from its list, or typed freely.</summary>
public enum TagSetTypes
{
    MultiSelect,
    SingleSelect,
    FreeText
}
