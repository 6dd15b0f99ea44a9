using System;
using System.Collections.Generic;

namespace Octopus.Server.MessageContracts;

/// <summary>A read-only set of string references, compared ignoring case.</summary>
public class ReadOnlyReferenceCollection : ReadOnlyReferenceCollection<string>
{
    public ReadOnlyReferenceCollection(IEnumerable<string> items) : base(new HashSet<string>(items, StringComparer.OrdinalIgnoreCase))
    {
    }
}
