/*
 * Declares eight Execute overloads, one with a result and one without for each count of one to
 * four services. The work receives the services, given in its type-parameter order, followed by
 * the caller's token; the name labels the unit of work. A caller picks the overload by the shape
 * of its delegate, and a result comes back through Task<TResult>.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Core.Infrastructure.UnitsOfWork;

/// <summary>
/// Runs a piece of work in a unit of work of its own: the services it takes are resolved for it,
/// and released when it ends.
/// </summary>
public interface IUnitOfWorkExecutor
{
    /// <summary>
    /// The notnull constraint limits each service type to non-nullable types, so the work never
    /// receives a null service.
    /// </summary>
    Task Execute<T1>(Func<T1, CancellationToken, Task> work, CancellationToken cancellationToken, string name) where T1 : notnull;
    Task<TResult> Execute<T1, TResult>(Func<T1, CancellationToken, Task<TResult>> work, CancellationToken cancellationToken, string name) where T1 : notnull;
    Task Execute<T1, T2>(Func<T1, T2, CancellationToken, Task> work, CancellationToken cancellationToken, string name) where T1 : notnull where T2 : notnull;
    Task<TResult> Execute<T1, T2, TResult>(Func<T1, T2, CancellationToken, Task<TResult>> work, CancellationToken cancellationToken, string name) where T1 : notnull where T2 : notnull;
    Task Execute<T1, T2, T3>(Func<T1, T2, T3, CancellationToken, Task> work, CancellationToken cancellationToken, string name) where T1 : notnull where T2 : notnull where T3 : notnull;
    Task<TResult> Execute<T1, T2, T3, TResult>(Func<T1, T2, T3, CancellationToken, Task<TResult>> work, CancellationToken cancellationToken, string name) where T1 : notnull where T2 : notnull where T3 : notnull;
    /// <summary>
    /// Work needing more than four services has no overload here; one would have to be added here
    /// and in each implementation.
    /// </summary>
    Task Execute<T1, T2, T3, T4>(Func<T1, T2, T3, T4, CancellationToken, Task> work, CancellationToken cancellationToken, string name) where T1 : notnull where T2 : notnull where T3 : notnull where T4 : notnull;
    Task<TResult> Execute<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, CancellationToken, Task<TResult>> work, CancellationToken cancellationToken, string name) where T1 : notnull where T2 : notnull where T3 : notnull where T4 : notnull;
}
