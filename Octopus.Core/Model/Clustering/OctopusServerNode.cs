using Octopus.Data.Model;

namespace Octopus.Core.Model.Clustering
{
    /// <summary>A node of the server cluster.</summary>
    public class OctopusServerNode : IId
    {
        public string Id { get; private set; } = string.Empty;

        /// <summary>The id of the node with the given name.</summary>
        public static string BuildId(string name) => $"OctopusServerNodes-{name}";
    }
}
