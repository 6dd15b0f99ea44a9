using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Octopus.Core.Model;

public static class IdManipulation
{
    /// <summary>A snapshot's id: its owner's id and a hash of its content, so equal snapshots of one owner share an id.</summary>
    public static string GenerateSnapshotId(string ownerIdString, object snapshot)
        => $"{ownerIdString}-s-{Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(snapshot))))[..12].ToLowerInvariant()}";
}
