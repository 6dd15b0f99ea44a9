using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Model.ServerTaskApproval;
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.Extensibility.ITSM.Core.Precondition;

namespace Octopus.Server.Extensibility.ITSM.Core;

class ChangeSelector: IChangeSelector
{
    readonly ICanDeployCalculator canDeployCalculator;
    
    public ChangeSelector(ICanDeployCalculator canDeployCalculator)
    {
        this.canDeployCalculator = canDeployCalculator;
    }

    /// <summary>
    /// Where more than one change is found for a server task, then a single candidate change must be selected
    /// We can identify three groupings of the changes, based on the response to the CanDeploy calculator:
    /// - Run: Some changes can allow the deployment/runbook to initiate
    /// - Wait: Some changes require octopus to wait (approval is pending and/or before the change window)
    /// - Terminate: Some changes result in the deployment/runbook being terminate.
    /// We have decided that the Run grouping has top priority, so if changes are found with this response, we only
    /// need to consider changes in this grouping. The next highest priority is the highest numbered change from
    /// with the wait response. If neither of those two categories have changes, we terminate
    /// </summary>
    public Change? SelectBestChange(IEnumerable<Change>? changes)
    {
        if (changes is null)
            return null;
        
        // The input is materialised once, because grouping runs the calculator on each change.
        var targetChanges = changes.ToList();
        if (targetChanges.IsNullOrEmpty()) return null;
        
        // The Terminate bucket is never selected, so if every change terminates the result is
        // null.
        var buckets = targetChanges
            .GroupBy(c => canDeployCalculator.Calculate(c).Action)
            .ToDictionary(k => k.Key, v => v.ToList());

        var candidates = 
            buckets.ContainsKey(CanDeployResponseAction.Run) 
                ? buckets[CanDeployResponseAction.Run] 
                : Enumerable.Empty<Change>();

        // A Run change wins even when a Wait change has a higher number.
        var bestChange = SelectByChangeNumber(candidates);
        if (bestChange is not null)
            return bestChange;

        candidates = 
            buckets.ContainsKey(CanDeployResponseAction.Wait) 
                ? buckets[CanDeployResponseAction.Wait] 
                : Enumerable.Empty<Change>();
        
        bestChange = SelectByChangeNumber(candidates);

        return bestChange;
    }

    /// <summary>
    /// MaxBy returns null for an empty sequence and the first of equal maxima on a tie.
    /// </summary>
    Change? SelectByChangeNumber(IEnumerable<Change> changes)
    {
        return changes
            .MaxBy(c => GetNumericValue(c.Number));
    }

    /// <summary>
    /// All digits are joined, so "CHG0030012" gives 30012 and "A1B2" gives 12. A null number ranks
    /// below every other number.
    /// </summary>
    int GetNumericValue(string value)
    {
        if (value is null)
            return int.MinValue;

        // Extract digits
        var digits = new string(value.ToCharArray().Where(char.IsDigit).ToArray());

        // Parse the digits to an integer
        return int.Parse(digits);
    }
}
