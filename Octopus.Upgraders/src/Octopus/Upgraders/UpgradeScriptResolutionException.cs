/*
 * Wraps an Autofac resolution failure for a script type, naming the type and the whitelist class,
 * and keeps the original as the inner exception.
 */
using System;
using Autofac.Core;

namespace Octopus.Upgraders;

public class UpgradeScriptResolutionException(Type scriptType, DependencyResolutionException innerException)
    : Exception(
        $"Failed to resolve script {scriptType.FullName}. " +
        $"One of its dependencies probably needs to be whitelisted in {nameof(DatabaseUpgradeScriptDependencies)}. " +
        $"Exception Details: {innerException.Message}",
        innerException);
