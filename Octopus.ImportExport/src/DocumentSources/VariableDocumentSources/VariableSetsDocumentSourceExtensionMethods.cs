/*
 * Provides a small fluent pipeline for rewriting imported variable declarations. WithLog wraps a
 * declaration together with a task log. Each Fix step loads the declaration into a builder,
 * changes its scope or value, builds a declaration and returns a fresh context carrying the same
 * log. This lets steps be chained, and callers read VariableDeclaration at the end of the chain.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.Core.Util;
using Octopus.Diagnostics;
using Octopus.Variables;
using Octopus.CoreUtilities.Extensions;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.TinyTypes;

namespace Octopus.ImportExport.DocumentSources.VariableDocumentSources
{
    static class VariableSetsDocumentSourceExtensionMethods
    {
        public class VariableScopeFixContext
        {
            public VariableDeclaration VariableDeclaration;
            public ITaskLog TaskLog; //Keeping this here so that it can optionally be passed up the pipeline
        }

        public static VariableScopeFixContext WithLog(this VariableDeclaration variable, ITaskLog taskLog)
        {
            return new VariableScopeFixContext
            {
                VariableDeclaration = variable,
                TaskLog = taskLog
            };
        }

        /// <summary>
        /// Replaces only the scope values the mapping knows, after converting each to the key type;
        /// unmapped values are kept. If the scope field is absent, the declaration is rebuilt as it
        /// is.
        /// </summary>
        public static VariableScopeFixContext FixVariableScope<TModel, TKey>(this VariableScopeFixContext variableContext, ScopeField scope, ImportProcessingResult<TModel, TKey> mapping)
            where TModel : class, Octopus.Data.Model.IId<TKey>
        {
            var variableBuilder = new VariableDeclarationBuilder(variableContext.VariableDeclaration);
            if (!variableContext.VariableDeclaration.Scope.ContainsKey(scope)) return new VariableScopeFixContext
            {
                VariableDeclaration = variableBuilder.Build(),
                TaskLog = variableContext.TaskLog
            };

            
            var toReplace = variableContext.VariableDeclaration.Scope[scope].Where(x => mapping.HasMapping(x.ConvertToDatabaseKeyType<TKey>())).ToList();
            LogScopeReplacements(variableContext.TaskLog, variableContext.VariableDeclaration, scope, mapping, toReplace);
            // Unmapped values come first and mapped ones are appended: scope [A, B] with only A
            // mapped to X becomes B, X. Except also drops duplicate kept values.
            var newValue = new ScopeValue(variableContext.VariableDeclaration.Scope[scope].Except(toReplace).Concat(toReplace.Select(v => mapping.GetMapping(v.ConvertToDatabaseKeyType<TKey>()).TargetId.ToString())));

            variableBuilder.Scope.Set(scope, newValue);

            return new VariableScopeFixContext
            {
                VariableDeclaration = variableBuilder.Build(),
                TaskLog = variableContext.TaskLog
            };
        }

        static void LogScopeReplacements<TModel, TKey>(ILog taskLog, VariableDeclaration variable, ScopeField scope, ImportProcessingResult<TModel, TKey> mapping, List<string> toReplace)
            where TModel : class, Octopus.Data.Model.IId<TKey>
        {
            // A single verbose line per scope field, written only when at least one value is being
            // replaced.
            if (toReplace.Any())
                taskLog.Verbose($"Replacing '{scope}' scopes on variable '{variable.Name}'");
        }

        /// <summary>
        /// Sets the value to the mapping's TargetId only when the variable's type equals the given
        /// type; otherwise the declaration is rebuilt unchanged.
        /// </summary>
        public static VariableScopeFixContext FixVariableValue<TKey>(this VariableScopeFixContext variableContext, VariableType type, IImportedDocumentMapping<TKey> mapping)
        {
            var variableBuilder = new VariableDeclarationBuilder(variableContext.VariableDeclaration);
            if (variableContext.VariableDeclaration.Type != type)
                return new VariableScopeFixContext
                {
                    VariableDeclaration = variableBuilder.Build(),
                    TaskLog = variableContext.TaskLog
                };

            variableBuilder.SetValue(mapping.TargetId);
            return new VariableScopeFixContext
            {
                VariableDeclaration = variableBuilder.Build(),
                TaskLog = variableContext.TaskLog
            };
        }
    }
}
