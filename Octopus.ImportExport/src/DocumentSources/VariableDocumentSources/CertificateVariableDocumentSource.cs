/*
 * Carries certificate variables through export and import. Export registers the certificate named
 * by the value, and import brings it across and swaps the value for the target certificate's id.
 * Variables of other types or with a blank value are ignored, and import returns them as given.
 */
using Octopus.Variables;
using Octopus.Variables.Special;
using Octopus.Server.Extensibility.HostServices.Diagnostics;
using Octopus.TinyTypes;

namespace Octopus.ImportExport.DocumentSources.VariableDocumentSources
{
    class CertificateVariableDocumentSource : IVariableDocumentSource
    {
        readonly CertificateDocumentSource certificateDocumentSource;

        public CertificateVariableDocumentSource(CertificateDocumentSource certificateDocumentSource)
        {
            this.certificateDocumentSource = certificateDocumentSource;
        }

        public void ProcessDocumentsForExport(ExportContext context, VariableDeclaration variableDeclaration, ImportExportBreadcrumb exportBreadcrumb)
        {
            if (string.IsNullOrWhiteSpace(variableDeclaration.Value) || variableDeclaration.Type != VariableType.Certificate) return;
            certificateDocumentSource.ProcessDocumentsForExport(context, new[] { variableDeclaration.Value }, exportBreadcrumb);
        }

        public VariableDeclaration ImportDocument(ImportContext context, VariableDeclaration importedVariable, ITaskLog taskLog, ImportExportBreadcrumb importBreadcrumb)
        {
            if (string.IsNullOrWhiteSpace(importedVariable.Value) || importedVariable.Type != VariableType.Certificate) return importedVariable;

            // The mapping is looked up by the original value, the same id that was just imported.
            var newCert = certificateDocumentSource.ImportDocuments(context, [importedVariable.Value], importBreadcrumb).GetMapping(importedVariable.Value);

            // The value is replaced through the builder chain, which returns a newly built
            // declaration.
            return importedVariable.WithLog(taskLog)
                .FixVariableValue(VariableType.Certificate, newCert)
                .VariableDeclaration;
        }
    }
}
