/*
 * Runs work in a named Autofac child lifetime scope: it opens the scope from the injected one,
 * resolves each requested service from it, awaits the work with the caller's token, then disposes
 * the scope asynchronously. Every overload follows these same steps and differs only in how many
 * services it resolves and whether it returns the work's result. Services registered per lifetime
 * scope are therefore created anew for each call and released when it ends, while singletons come
 * from the parent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;

namespace Octopus.Core.Infrastructure.UnitsOfWork;

/// <summary>Each unit of work is a lifetime scope of its own, named after the work.</summary>
public class UnitOfWorkExecutor(ILifetimeScope lifetimeScope) : IUnitOfWorkExecutor
{
    public async Task Execute<T1>(Func<T1, CancellationToken, Task> work, CancellationToken cancellationToken, string name) where T1 : notnull
    {
        // The name becomes the scope's tag, so registrations made per matching lifetime scope with
        // that tag get one instance for this unit.
        await using var scope = lifetimeScope.BeginLifetimeScope(name);
        // Resolve throws if T1 is not registered, before the work runs; await using still disposes
        // the scope on that path and when the work throws.
        await work(scope.Resolve<T1>(), cancellationToken);
    }

    public async Task<TResult> Execute<T1, TResult>(Func<T1, CancellationToken, Task<TResult>> work, CancellationToken cancellationToken, string name) where T1 : notnull
    {
        await using var scope = lifetimeScope.BeginLifetimeScope(name);
        // The work is awaited inside the scope, so its services stay undisposed until the result
        // is ready.
        return await work(scope.Resolve<T1>(), cancellationToken);
    }

    public async Task Execute<T1, T2>(Func<T1, T2, CancellationToken, Task> work, CancellationToken cancellationToken, string name) where T1 : notnull where T2 : notnull
    {
        await using var scope = lifetimeScope.BeginLifetimeScope(name);
        // Services are resolved from left to right out of one scope, so two parameters of the same
        // per-scope type receive the same instance.
        await work(scope.Resolve<T1>(), scope.Resolve<T2>(), cancellationToken);
    }

    public async Task<TResult> Execute<T1, T2, TResult>(Func<T1, T2, CancellationToken, Task<TResult>> work, CancellationToken cancellationToken, string name) where T1 : notnull where T2 : notnull
    {
        await using var scope = lifetimeScope.BeginLifetimeScope(name);
        return await work(scope.Resolve<T1>(), scope.Resolve<T2>(), cancellationToken);
    }

    public async Task Execute<T1, T2, T3>(Func<T1, T2, T3, CancellationToken, Task> work, CancellationToken cancellationToken, string name) where T1 : notnull where T2 : notnull where T3 : notnull
    {
        await using var scope = lifetimeScope.BeginLifetimeScope(name);
        await work(scope.Resolve<T1>(), scope.Resolve<T2>(), scope.Resolve<T3>(), cancellationToken);
    }

    public async Task<TResult> Execute<T1, T2, T3, TResult>(Func<T1, T2, T3, CancellationToken, Task<TResult>> work, CancellationToken cancellationToken, string name) where T1 : notnull where T2 : notnull where T3 : notnull
    {
        await using var scope = lifetimeScope.BeginLifetimeScope(name);
        return await work(scope.Resolve<T1>(), scope.Resolve<T2>(), scope.Resolve<T3>(), cancellationToken);
    }

    public async Task Execute<T1, T2, T3, T4>(Func<T1, T2, T3, T4, CancellationToken, Task> work, CancellationToken cancellationToken, string name) where T1 : notnull where T2 : notnull where T3 : notnull where T4 : notnull
    {
        await using var scope = lifetimeScope.BeginLifetimeScope(name);
        await work(scope.Resolve<T1>(), scope.Resolve<T2>(), scope.Resolve<T3>(), scope.Resolve<T4>(), cancellationToken);
    }

    public async Task<TResult> Execute<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, CancellationToken, Task<TResult>> work, CancellationToken cancellationToken, string name) where T1 : notnull where T2 : notnull where T3 : notnull where T4 : notnull
    {
        await using var scope = lifetimeScope.BeginLifetimeScope(name);
        return await work(scope.Resolve<T1>(), scope.Resolve<T2>(), scope.Resolve<T3>(), scope.Resolve<T4>(), cancellationToken);
    }
}
