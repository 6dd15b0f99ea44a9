/*
 * Base of the endpoint types. Subclasses supply the target type, description and deep clone, and
 * may override variable contribution, related documents and script console support, whose defaults
 * are empty or false. By default, equality depends only on the runtime type.
 */
using System;
using System.Collections.Generic;
using Octopus.Data.Model.Cloning;
using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables;

namespace Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

/// <summary>
/// How the server reaches a deployment target: the variables it gives a deployment and the
/// documents it refers to.
/// </summary>
public abstract class Endpoint : IDeepCloneable<Endpoint>, IEquatable<Endpoint>
{
    protected Endpoint()
    {
    }

    /// <summary>
    /// Takes nothing from source, because this base class holds no state.
    /// </summary>
    protected Endpoint(Endpoint source)
    {
    }

    public abstract DeploymentTargetType DeploymentTargetType { get; }
    public abstract string? Description { get; }
    public virtual bool ScriptConsoleSupported => false;

    public virtual IEnumerable<Variable> ContributeVariables() => Array.Empty<Variable>();
    public virtual IEnumerable<(string, DocumentType)> GetRelatedDocuments() => Array.Empty<(string, DocumentType)>();

    public abstract Endpoint DeepClone();

    /// <summary>
    /// By default, any two endpoints of the same concrete type are equal.
    /// </summary>
    public virtual bool Equals(Endpoint? other) => other is not null && other.GetType() == GetType();
    public override bool Equals(object? obj) => Equals(obj as Endpoint);
    /// <summary>
    /// Hashes by type alone, so it stays consistent with the default Equals.
    /// </summary>
    public override int GetHashCode() => GetType().GetHashCode();
}
