/*
 * Carries a failure together with the breadcrumb path where it happened, and appends that path to
 * the exception message so the log shows where the failure arose.
 */
using System;
using Octopus.Shared;

namespace Octopus.ImportExport.DocumentSources
{
    internal class BreadcrumbedException : ControlledFailureException
    {
        public BreadcrumbedException(ImportExportBreadcrumb breadcrumb, string message, Exception innerException)
            : base(GenerateMessage(breadcrumb, message), innerException)
        {
            Breadcrumb = breadcrumb;
        }

        public ImportExportBreadcrumb Breadcrumb { get; }

        private static string GenerateMessage(ImportExportBreadcrumb breadcrumb, string message)
        {
            // A full stop is added only when missing, so "Bad id" becomes "Bad id." followed by a
            // new line and "Reference path:" with the crumbs.
            var extraDot = message.EndsWith(".") ? string.Empty : ".";
            return $"{message}{extraDot}\r\nReference path: {breadcrumb}";
        }
    }
}
