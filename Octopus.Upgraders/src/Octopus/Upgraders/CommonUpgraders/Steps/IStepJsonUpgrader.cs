/*
 * Contract for upgraders that rewrite whole steps, choosing rows by a text filter and by target
 * process tables.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.CommonUpgraders.Steps;

[Flags]
internal enum AffectsStepsIn
{
    NotInitialized = 0,
    DeploymentProcess = 1,
    RunbookProcess = 2
}

internal interface IStepJsonUpgrader
{
    string FilterTerm { get; }
    AffectsStepsIn Affects { get; }

    void UpgradeStep(JObject step);
}
