using Octopus.Data.Model;

namespace Octopus.Core.Model.Users;

/// <summary>A named set of permissions that teams are given.</summary>
public class UserRole(string id, string name) : IId, INamed
{
    public string Id { get; private set; } = id;
    public string Name { get; private set; } = name;
}
