/*
 * Describes the server an export came from: its name doubles as the document id, it holds the
 * database version trimmed to three parts, and it records when the export was created. The
 * constructor that takes a Version also stores MagicValue as a sensitive string in Hello.
 */
using System;
using Newtonsoft.Json;
using Octopus.Data.Model;

namespace Octopus.Migrator.Core.ExportProcess
{
    public class ServerMetadata : IDocument
    {
        //Here so we can try to ensure if we change the key we find out
        //It is used to encrypt/decrypt a known string.
        public const string MagicValue = "Hello";

        [JsonConstructor]
        public ServerMetadata(string serverName, string databaseVersion, DateTimeOffset createdDateTimeOffset)
        {
            Id = serverName;
            Name = serverName;
            // Version.ToString(3) keeps three parts, so "2020.1.5.12" becomes "2020.1.5"; a
            // version with only two parts throws an ArgumentException.
            DatabaseVersion = new Version(databaseVersion).ToString(3);
            Created = createdDateTimeOffset;
        }
        
        public ServerMetadata(string serverName, Version databaseVersion, DateTimeOffset createdDateTimeOffset)
        {
            Id = serverName;
            Name = serverName;
            Hello = MagicValue.ToSensitiveString();
            DatabaseVersion = databaseVersion.ToString(3);
            Created = createdDateTimeOffset;
        }

        public string Id { get; }
        public string Name { get; }
        public DateTimeOffset Created { get; private set; }
        public string? DatabaseVersion { get; set; }

        public Data.Model.SensitiveString? Hello { get; private set; }
    }
}
