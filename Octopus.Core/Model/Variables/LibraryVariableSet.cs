/*
 * A named library set in a space that points at the id of the variable set holding its values. It
 * carries a list of parameter templates, which ChangeTemplates replaces with a copy of its input.
 */
using Octopus.Server.MessageContracts.Features.VariableSets;
using Octopus.Core.Model.Projects;
using System.Collections.Generic;
using Octopus.Core.Model.Spaces;
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Spaces;

namespace Octopus.Core.Model.Variables;

/// <summary>A set of variables in a space's library, which projects include.</summary>
public class LibraryVariableSet(string id, SpaceId spaceId, string name, string variableSetId) : IId, INamed, IMayHaveSpace
{
    public string Id { get; private set; } = id;
    public SpaceId SpaceId { get; private set; } = spaceId;
    public string Name { get; private set; } = name;
    public string VariableSetId { get; private set; } = variableSetId;
    public VariableSetContentType ContentType { get; init; }
    public List<ActionTemplateParameter> Templates { get; private set; } = [];

    public void ChangeSpaceId(SpaceId spaceId) => SpaceId = spaceId;
    public void ChangeTemplates(IEnumerable<ActionTemplateParameter> templates) => Templates = [.. templates];

    /// <summary>
    /// The space is required on this class, so the explicit IMayHaveSpace member exposes it as a
    /// nullable to callers that use that interface.
    /// </summary>
    SpaceId? IMayHaveSpace.SpaceId => SpaceId;
}
