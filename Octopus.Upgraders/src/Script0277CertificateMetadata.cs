/*
 * Adds a CertificateMetadata object to every stored certificate document, both for rows of the
 * Certificate table and for Certificate files in an export set. Each path reads a document and
 * hands its JSON to UpgradeCertificate with the matching encryption: the injected one for the
 * database, or the upgrade context's for the export set. It then logs a warning if the certificate
 * could not be read, reports progress, and writes the document back. UpgradeCertificate decrypts
 * and parses the certificate and stores either a Valid object built by GetMetadata and
 * GetCertificateMetadata, or an Invalid one that carries the error text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DbUp.Engine.Output;
using Newtonsoft.Json.Linq;
using Octopus.Core.Initialization;
using Octopus.Upgraders.ExportSet;
using Serilog;

namespace Octopus.Upgraders.UpgradeScripts
{
    public class Script0277CertificateMetadata : UpgradeScript
    {
        /// <summary>
        /// Used only by the SQL path; the export-set path takes its encryption from the upgrade
        /// context instead.
        /// </summary>
        private readonly IUpgradeScriptEncryption databaseUpgradeScriptEncryption;
        /// <summary>
        /// Shared by both paths: it parses the decrypted bytes and also computes the thumbprint and
        /// subject alternative names for each certificate.
        /// </summary>
        private readonly IUpgradeScriptCertificateParser certificateParser;
        private readonly ILogger logger;

        public Script0277CertificateMetadata(IUpgradeScriptEncryption databaseUpgradeScriptEncryption, IUpgradeScriptCertificateParser certificateParser, ILogger logger)
        {
            this.databaseUpgradeScriptEncryption = databaseUpgradeScriptEncryption;
            this.certificateParser = certificateParser;
            this.logger = logger;
        }

        /// <summary>
        /// Loads all certificate files up front so the total is known for progress messages. Each
        /// file is saved back even when its certificate failed, so the Invalid metadata is written
        /// too.
        /// </summary>
        public override void UpgradeExportSet(IExportSet exportSet, ExportSetUpgradeContext context)
        {
            var files = exportSet.GetAll("Certificate").ToArray();
            var totalNumberOfCertificates = files.Count();

            for (var i = 0; i < totalNumberOfCertificates; i++)
            {
                var exportSetFile = files[i];
                var certificateJObject = exportSetFile.ParseJson();

                UpgradeCertificate(certificateJObject, context.ExportSetEncryption, certificateParser, out var certificateWasValid, out var errorMessage);

                if (!certificateWasValid)
                {
                    // Name and SpaceId are read only for the warning; the document is still saved
                    // below.
                    var name = certificateJObject["Name"].Value<string>();
                    var spaceId = certificateJObject["SpaceId"].Value<string>();

                    logger.Warning("Failed to upgrade Certificate \"{name}\" in {spaceId}. Reason: {errorMessage}", name, spaceId, errorMessage);
                }

                // Progress is reported every 100 certificates and once at the end; for 250 files
                // the messages read 100/250, 200/250 and 250/250.
                var numberOfUpgradedCertificates = i + 1;

                if (numberOfUpgradedCertificates % 100 == 0 || numberOfUpgradedCertificates == totalNumberOfCertificates)
                {
                    logger.Information("{numberOfUpgradedCertificates}/{totalNumberOfCertificates} certificates upgraded.", numberOfUpgradedCertificates, totalNumberOfCertificates);
                }

                exportSet.SaveExportSetFile(exportSetFile.DocumentId, certificateJObject.ToJsonString());
            }
        }

        public override void UpgradeSql(IDbCommandExecutor commandExecutor, IUpgradeLog log)
        {
            // The count is taken before streaming and serves only the progress messages, so the
            // final message appears when the counter reaches this earlier count.
            var numberOfCertificates = commandExecutor.ExecuteScalar<int>("SELECT COUNT(Id) FROM [dbo].[Certificate]");
            // Name and SpaceId are carried along only so warnings can name the certificate without
            // reading its JSON.
            var records = commandExecutor.Stream("SELECT [Id], [JSON], [Name], [SpaceId] FROM [dbo].[Certificate]", record => new Record((string)record["Id"],
                                                                                                                                           (string)record["JSON"],
                                                                                                                                           (string)record["Name"],
                                                                                                                                           (string)record["SpaceId"]));
            var numberOfUpgradedCertificates = 0;

            foreach (var record in records)
            {
                var certificateJObject = JObject.Parse(record.Json);
                
                UpgradeCertificate(certificateJObject, databaseUpgradeScriptEncryption, certificateParser, out var certificateWasValid, out var errorMessage);

                if (!certificateWasValid)
                {
                    log.LogWarning($"Failed to upgrade Certificate \"{record.Name}\" in {record.SpaceId}. Reason: {errorMessage}");
                }

                numberOfUpgradedCertificates += 1;

                if (numberOfUpgradedCertificates % 100 == 0 || numberOfUpgradedCertificates == numberOfCertificates)
                {
                    log.LogInformation($"{numberOfUpgradedCertificates}/{numberOfCertificates} certificates upgraded.");
                }

                // Every row is rewritten, valid or not, and the whole modified JSON replaces the
                // stored value.
                commandExecutor.ExecuteNonQuery("UPDATE [dbo].[Certificate] SET [JSON] = @json WHERE [Id] = @id",
                                                new Dictionary<string, object>
                                                {
                                                    { "id", record.Id }, { "json", certificateJObject.ToString() }
                                                });
            }
        }

        /// <summary>
        /// Reading the fields, decrypting, base64 decoding, parsing and building metadata all run
        /// inside one try. A missing field, a decryption failure, bad base64 or a parse error
        /// therefore ends in Invalid metadata with the exception message, and the upgrade does not
        /// stop. The document is changed in place either way, and the outcome is returned through
        /// the out parameters.
        /// </summary>
        private static void UpgradeCertificate(JObject certificateJObject, IUpgradeScriptEncryption encryption, IUpgradeScriptCertificateParser certificateParser, out bool certificateWasValid, out string errorMessage)
        {
            JObject certificateMetadata;

            try
            {
                var encryptedCertificateData = certificateJObject["CertificateData"].Value<string>();
                var certificateData = Convert.FromBase64String(encryption.Decrypt(encryptedCertificateData));
                var encryptedCertificatePassword = certificateJObject["Password"].Value<string>();
                // An empty or absent password is passed to the parser as an empty string and is
                // not decrypted.
                var certificatePassword = string.IsNullOrEmpty(encryptedCertificatePassword) ? string.Empty : encryption.Decrypt(encryptedCertificatePassword);
                var parseResult = certificateParser.Parse(certificateData, certificatePassword);

                certificateMetadata = GetMetadata(parseResult, certificateParser);
                certificateWasValid = true;
                errorMessage = string.Empty;
            }
            catch (Exception e)
            {
                certificateMetadata = GetInvalidMetadata(e.Message);
                certificateWasValid = false;
                errorMessage = e.Message;
            }
            
            // Assigning by property name overwrites any existing CertificateMetadata, so running
            // the upgrade again replaces the object rather than adding a second one.
            certificateJObject[nameof(CertificateResource.CertificateMetadata)] = certificateMetadata;
        }

        /// <summary>
        /// Type is stored as the text of the enum member name. The root certificate and each chain
        /// entry go through GetCertificateMetadata, so all share one shape, and an empty chain
        /// gives an empty array.
        /// </summary>
        private static JObject GetMetadata(UpgradeScriptCertificateParseResult parseResult, IUpgradeScriptCertificateParser certificateParser)
            => new JObject
            {
                { nameof(CertificateMetadata.Type), nameof(CertificateMetadataType.Valid) },
                { nameof(CertificateMetadata.CertificateDataFormat), parseResult.Format },
                { nameof(CertificateMetadata.HasPrivateKey), parseResult.HasPrivateKey },
                { nameof(CertificateMetadata.RootCertificate), GetCertificateMetadata(parseResult.Certificate, certificateParser) },
                { nameof(CertificateMetadata.CertificateChain), new JArray(parseResult.CertificateChain.Select(c => GetCertificateMetadata(c, certificateParser))) }
            };

        /// <summary>
        /// SerialNumber is the serial's byte array written as uppercase hex. Subject and issuer use
        /// BouncyCastle's string form with the reverse flag set and the default attribute symbols.
        /// Thumbprint and alternative names come from the parser.
        /// </summary>
        private static JObject GetCertificateMetadata(Org.BouncyCastle.X509.X509Certificate certificate, IUpgradeScriptCertificateParser certificateParser)
            => new JObject
            {
                { nameof(CertificateMetadata.Version), certificate.Version },
                { nameof(CertificateMetadata.SerialNumber), Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(certificate.SerialNumber.ToByteArray()).ToUpperInvariant() },
                { nameof(CertificateMetadata.SignatureAlgorithmName), certificate.SigAlgName },
                { nameof(CertificateMetadata.NotBefore), new DateTimeOffset(certificate.NotBefore) },
                { nameof(CertificateMetadata.NotAfter), new DateTimeOffset(certificate.NotAfter) },
                { nameof(CertificateMetadata.SubjectName), certificate.SubjectDN.ToString(true, Org.BouncyCastle.Asn1.X509.X509Name.DefaultSymbols) },
                { nameof(CertificateMetadata.IssuerName), certificate.IssuerDN.ToString(true, Org.BouncyCastle.Asn1.X509.X509Name.DefaultSymbols) },
                { nameof(CertificateMetadata.Thumbprint), certificateParser.CalculateThumbprint(certificate) },
                { nameof(CertificateMetadata.SubjectAlternativeNames), new JArray(certificateParser.GetSubjectAlternativeNames(certificate)) }
            };

        /// <summary>
        /// Invalid entries hold only the type and the error message, with no certificate fields.
        /// </summary>
        private static JObject GetInvalidMetadata(string errorMessage)
            => new JObject
            {
                { nameof(CertificateMetadata.Type), nameof(CertificateMetadataType.Invalid) },
                { nameof(CertificateMetadata.ErrorMessage), errorMessage }
            };

        /// <summary>
        /// Holds one row from the streaming query, so each row's id and name are at hand for the
        /// update and the warning.
        /// </summary>
        private class Record
        {
            public Record(string id, string json, string name, string spaceId)
            {
                Id = id;
                Json = json;
                Name = name;
                SpaceId = spaceId;
            }

            public string Id { get; }
            public string Name { get; }
            public string Json { get; }
            public string SpaceId { get; }
        }
    }
}
