/*
 * A plain list of named references; it adds no members.
 */
using System.Collections.Generic;

namespace Octopus.Core.Resources;

public class NamedReferenceItemCollection : List<NamedReferenceItem>
{
}
