/*
 * Handles variables whose type the registry maps to the account document type, where the value
 * holds an account id. Export registers that account for export. Import brings the account across
 * and rewrites the variable value to the target account's id. Blank values and other types are
 * skipped, and import then returns the same declaration.
 */
using Octopus.Core.Model.Accounts.Spaces;
using Octopus.Core.Model.Variables;
using Octopus.Variables;
using Octopus.Variables.Special;
using Octopus.Server.Extensibility.HostServices.Diagnostics;

namespace Octopus.ImportExport.DocumentSources.VariableDocumentSources
{
    class AccountVariableDocumentSource : IVariableDocumentSource
    {
        readonly SpaceAccountDocumentSource spaceAccountDocumentSource;
        readonly IVariableTypeRegistry variableTypeRegistry;

        public AccountVariableDocumentSource(
            SpaceAccountDocumentSource spaceAccountDocumentSource,
            IVariableTypeRegistry variableTypeRegistry)
        {
            this.spaceAccountDocumentSource = spaceAccountDocumentSource;
            this.variableTypeRegistry = variableTypeRegistry;
        }

        public void ProcessDocumentsForExport(ExportContext context, VariableDeclaration variableDeclaration, ImportExportBreadcrumb exportBreadcrumb)
        {
            // The type is resolved through the registry rather than compared directly, so any
            // variable type registered as an account document matches.
            if (string.IsNullOrWhiteSpace(variableDeclaration.Value) || variableTypeRegistry.GetDocumentType(variableDeclaration.Type) != Server.Extensibility.Sashimi.Server.Contracts.DocumentType.Account) 
                return;
            spaceAccountDocumentSource.ProcessDocumentsForExport(context, new[] { variableDeclaration.Value }, exportBreadcrumb);
        }

        public VariableDeclaration ImportDocument(ImportContext context, VariableDeclaration importedVariable, ITaskLog taskLog, ImportExportBreadcrumb importBreadcrumb)
        {
            if (string.IsNullOrWhiteSpace(importedVariable.Value) || variableTypeRegistry.GetDocumentType(importedVariable.Type) != Server.Extensibility.Sashimi.Server.Contracts.DocumentType.Account)
                return importedVariable;
            // A single-id import; GetMapping looks up the mapping for that same original value.
            var newAccount = spaceAccountDocumentSource.ImportDocuments(context, [importedVariable.Value], importBreadcrumb).GetMapping(importedVariable.Value);

            // FixVariableValue receives the variable's own type, so its type check always passes
            // and the value becomes the new account's TargetId.
            return importedVariable.WithLog(taskLog).FixVariableValue(importedVariable.Type, newAccount).VariableDeclaration;
        }
    }
}
