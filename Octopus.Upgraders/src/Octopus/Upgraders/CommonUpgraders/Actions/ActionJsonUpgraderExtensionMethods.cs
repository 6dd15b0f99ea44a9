/*
 * Dispatches an action upgrader to one of two handlers, depending on whether it targets one action
 * type or filters actions by a search term.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Octopus.Upgraders.CommonUpgraders.Actions
{
    internal static class ActionJsonUpgraderExtensionMethods
    {
        /// <summary>
        /// Runs one of two void handlers by wrapping each in a function that returns a throwaway
        /// true, so Match does the type test.
        /// </summary>
        public static void Switch(this IActionJsonUpgrader actionJsonUpgrader,
            Action<ISpecificActionJsonUpgrader> specificAction,
            Action<IGeneralActionJsonUpgrader> generalAction)
        {
            Match(actionJsonUpgrader, 
                d =>
                {
                    specificAction(d);
                    return true;
                }, 
                o =>
                {
                    generalAction(o);
                    return true;
                });
        }

        public static T Match<T>(this IActionJsonUpgrader actionJsonUpgrader,
            Func<ISpecificActionJsonUpgrader, T> specificAction,
            Func<IGeneralActionJsonUpgrader, T> generalAction)
        {
            // Specific is tested first, so an upgrader implementing both interfaces takes the
            // specific branch; one implementing neither throws ArgumentOutOfRangeException.
            switch (actionJsonUpgrader)
            {
                case ISpecificActionJsonUpgrader specificActionJsonUpgrader:
                    return specificAction(specificActionJsonUpgrader);
                case IGeneralActionJsonUpgrader generalActionJsonUpgrader:
                    return generalAction(generalActionJsonUpgrader);
                default:
                    throw new ArgumentOutOfRangeException(nameof(actionJsonUpgrader));
            }
        }
    }
}
