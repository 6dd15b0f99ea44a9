/*
 * Defines how an action upgrader declares which stored documents it touches and how it rewrites
 * the JSON of a single action.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.CommonUpgraders.Actions
{
    /// <summary>
    /// Flags, so values combine: DeploymentProcess | RunbookProcess is 3, while NotInitialized (0)
    /// sets no table bit.
    /// </summary>
    [Flags]
    internal enum AffectsActionsIn
    {
        NotInitialized = 0,
        DeploymentProcess = 1,
        RunbookProcess = 2,
        ActionTemplate = 4,
        ActionTemplateVersion = 8
    }

    internal interface IActionJsonUpgrader
    {
        AffectsActionsIn Affects { get; }

        void UpgradeAction(JObject actionJsonWithoutActionType);
    }

    internal interface IGeneralActionJsonUpgrader : IActionJsonUpgrader
    {
        string FilterTerm { get; }
    }

    internal interface ISpecificActionJsonUpgrader : IActionJsonUpgrader
    {
        string ActionType { get; }
    }
}
