/*
 * Identifies a kind of deployment target by its id and carries a display name. Equality, hashing
 * and both operators look only at the id and ignore case, so the display name never affects
 * equality.
 */
using System;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts;

/// <summary>
/// A kind of deployment target; two instances with the same id are the same type.
/// </summary>
public class DeploymentTargetType : IEquatable<DeploymentTargetType>
{
    public DeploymentTargetType(string id, string displayName)
    {
        Id = id;
        DisplayName = displayName;
    }

    public string Id { get; }
    public string DisplayName { get; }

    public bool Equals(DeploymentTargetType? other) => other is not null && string.Equals(Id, other.Id, StringComparison.OrdinalIgnoreCase);
    public override bool Equals(object? obj) => Equals(obj as DeploymentTargetType);
    /// <summary>
    /// Hashes the id ignoring case, so "Foo" and "FOO" hash alike, matching Equals.
    /// </summary>
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Id);
    /// <summary>
    /// If the left side is null, the result is true only when the right side is also null.
    /// </summary>
    public static bool operator ==(DeploymentTargetType? a, DeploymentTargetType? b) => a?.Equals(b) ?? b is null;
    public static bool operator !=(DeploymentTargetType? a, DeploymentTargetType? b) => !(a == b);
    public override string ToString() => Id;
}
