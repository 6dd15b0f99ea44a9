/*
 * Checks that adding one script-output result into another concatenates each of its lists in call
 * order. Duplicate target ids are not merged, variables with the same name are not replaced, and
 * lists that neither input filled stay empty.
 */
using Octopus.Core.MessageContracts.ServiceBus;
using Octopus.Variables;

namespace Octopus.Tests;

public class Part009CoreMessageContractsTests
{
    [Fact]
    public void AddingResultsAppendsEveryListInCallOrderKeepingDuplicates()
    {
        var total = new ScriptOutputActionProcessResult();
        var first = new ScriptOutputActionProcessResult();
        first.GlobalVariablesToAddOrReplace.Add(new VariableDeclaration(null, "A", "1"));
        first.TargetIdsAdded.Add("Machines-1");
        var second = new ScriptOutputActionProcessResult();
        second.GlobalVariablesToAddOrReplace.Add(new VariableDeclaration(null, "A", "2"));
        second.TargetManifestCommaSeperatedVariablesToAppend.Add(new VariableDeclaration(null, "B", "x"));
        second.TargetIdsAdded.Add("Machines-1");
        second.TargetIdsRemoved.Add("Machines-2");

        total.Add(first);
        total.Add(second);

        // Both declarations of A survive, first then second, so Add appends rather than replacing
        // by name.
        Assert.Equal(new[] { "1", "2" }, total.GlobalVariablesToAddOrReplace.Select(v => v.Value));
        Assert.Equal("B", Assert.Single(total.TargetManifestCommaSeperatedVariablesToAppend).Name);
        Assert.Equal(new[] { "Machines-1", "Machines-1" }, total.TargetIdsAdded);
        Assert.Equal("Machines-2", Assert.Single(total.TargetIdsRemoved));
        Assert.Empty(total.GlobalCommaSeperatedVariablesToAppend);
    }
}
