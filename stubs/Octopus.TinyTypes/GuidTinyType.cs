// Stand-in for Octopus.TinyTypes (not served): a tiny type holding a Guid.
using System;

namespace Octopus.TinyTypes;

public abstract class GuidTinyType : TinyType<Guid>
{
    protected GuidTinyType(Guid value) : base(value)
    {
    }
}
