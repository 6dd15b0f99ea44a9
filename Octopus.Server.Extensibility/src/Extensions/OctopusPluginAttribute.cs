using System;

namespace Octopus.Server.Extensibility.Extensions
{
    /// <summary>
    /// Marks an Autofac module as a plug-in that the server loads with its own modules.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class OctopusPluginAttribute : Attribute
    {
        public OctopusPluginAttribute(string name, string author)
        {
            Name = name;
            Author = author;
        }

        public string Name { get; }
        public string Author { get; }
    }
}
