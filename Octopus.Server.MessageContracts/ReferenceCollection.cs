using System;
using System.Collections.Generic;

namespace Octopus.Server.MessageContracts;

/// <summary>A set of string references, compared ignoring case.</summary>
public class ReferenceCollection : ReferenceCollection<string>
{
    public ReferenceCollection() : this([])
    {
    }

    public ReferenceCollection(IEnumerable<string> items) : base(items, StringComparer.OrdinalIgnoreCase)
    {
    }
}
