using Octopus.TinyTypes;

namespace Octopus.Core.Model.Lifecycles;

/// <summary>The id of a lifecycle.</summary>
public class LifecycleId(string value) : CaseInsensitiveStringTinyType(value);
