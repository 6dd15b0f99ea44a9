using System;
using Octopus.Data.Model;

namespace Octopus.Core.Model.Projects;

/// <summary>An execution kept as a document with a key of the given type, stamped with when it was created.</summary>
public interface IExecution<TKey> : IExecution, IId<TKey>
{
    DateTimeOffset Created { get; }
}
