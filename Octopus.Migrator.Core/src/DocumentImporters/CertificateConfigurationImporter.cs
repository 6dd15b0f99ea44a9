/*
 * Imports certificate configuration documents and, when the type loads, maps the core certificate
 * type name onto this configuration type. Conversion filters out one fixed source ID. When the
 * converted document carries no certificate data, the X.509 certificate is rebuilt from the
 * decrypted CertificateBytes field, and an existing destination document with the same thumbprint
 * is kept instead.
 */
using FluentValidation;
using Octopus.Core.Model.Configuration;
using Octopus.Diagnostics;
using Octopus.Migrator.Core.ImportProcess;
using Octopus.Shared.Security.Certificates;
using Serilog;

namespace Octopus.Migrator.Core.DocumentImporters;

public class CertificateConfigurationImporter : ConventionBasedImporter<CertificateConfiguration>
{
    readonly ILogger logger;

    static CertificateConfigurationImporter()
    {
        TypeConversionBinder.Instance.RegisterTypeConversion(
            "Octopus.Core",
            "Octopus.Core.Model.Certificates.Certificate",
            typeof(CertificateConfiguration));
    }
    public CertificateConfigurationImporter(IValidator<CertificateConfiguration> validator, ISystemLog systemLog, ILogger logger)
        : base(systemLog, validator)
    {
        this.logger = logger;
        SpecialIds();
    }

    public override bool Filter(ImportedDocument source, ImportContext context)
    {
        // This is the token signature certificate
        return source.SourceId != "certificate-azure";
    }
    
    protected override CertificateConfiguration Convert(ImportedDocument source, ImportContext context, string destinationId,
        CertificateConfiguration? existing)
    {
        var converted = base.Convert(source, context, destinationId, existing);
        
        if (converted.CertificateData?.Value == null)
        {
            converted.ChangeX509Certificate(CertificateEncoder.FromBase64String(source.DecryptAsBase64("CertificateBytes"), logger));
        }

        // If Thumbprints are the same then, no change
        if (existing is not null && converted.Thumbprint == existing.Thumbprint)
        {
            return existing;
        }
        
        return converted;
    }
}
