/*
 * Collects the changes that processing script output actions produces. These are variables to add
 * or replace and comma-separated variables to append, each for global scope and for the target
 * manifest, plus target ids added and removed. Add merges separate results into one.
 */
using System.Collections.Generic;
using Octopus.Variables;

namespace Octopus.Core.MessageContracts.ServiceBus
{
    public class ScriptOutputActionProcessResult
    {
        /// <summary>
        /// Every list starts empty, so a result that no action touched adds nothing when it is
        /// merged.
        /// </summary>
        public List<VariableDeclaration> GlobalVariablesToAddOrReplace { get; private set; } = new List<VariableDeclaration>();

        public List<VariableDeclaration> GlobalCommaSeperatedVariablesToAppend { get; private set; } = new List<VariableDeclaration>();

        public List<VariableDeclaration> TargetManifestVariablesToAddOrReplace { get; private set; } = new List<VariableDeclaration>();

        public List<VariableDeclaration> TargetManifestCommaSeperatedVariablesToAppend { get; private set; } = new List<VariableDeclaration>();

        public List<string> TargetIdsAdded { get; private set; } = new List<string>();

        public List<string> TargetIdsRemoved { get; private set; } = new List<string>();

        /// <summary>
        /// Appends each list of the other result to the matching list here, keeping order and
        /// duplicates: two results that each remove target "A" give a TargetIdsRemoved of ["A",
        /// "A"]. The argument is not changed, and a null argument throws when its first property is
        /// read.
        /// </summary>
        public void Add(ScriptOutputActionProcessResult scriptOutputActionProcessResult)
        {
            GlobalVariablesToAddOrReplace.AddRange(scriptOutputActionProcessResult.GlobalVariablesToAddOrReplace);
            GlobalCommaSeperatedVariablesToAppend.AddRange(scriptOutputActionProcessResult.GlobalCommaSeperatedVariablesToAppend);
            TargetManifestVariablesToAddOrReplace.AddRange(scriptOutputActionProcessResult.TargetManifestVariablesToAddOrReplace);
            TargetManifestCommaSeperatedVariablesToAppend.AddRange(scriptOutputActionProcessResult.TargetManifestCommaSeperatedVariablesToAppend);
            TargetIdsRemoved.AddRange(scriptOutputActionProcessResult.TargetIdsRemoved);
            TargetIdsAdded.AddRange(scriptOutputActionProcessResult.TargetIdsAdded);
        }
    }
}
