using System.Collections.Generic;

namespace Octopus.Server.MessageContracts.Features.Forms;

/// <summary>The values a deployment prompts for, and their elements.</summary>
public class Form
{
    public List<FormElement> Elements { get; init; } = new();
    public Dictionary<string, string?> Values { get; init; } = new();
}
