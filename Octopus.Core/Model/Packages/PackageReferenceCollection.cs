using System.Collections.Generic;
using System.Linq;
using Octopus.Server.Extensibility.HostServices.Model;

namespace Octopus.Core.Model.Packages;

/// <summary>The packages an action or template refers to; the primary one has no name.</summary>
public class PackageReferenceCollection : List<PackageReference>
{
    public PackageReference? PrimaryPackage => this.FirstOrDefault(p => p.IsPrimaryPackage);
}
