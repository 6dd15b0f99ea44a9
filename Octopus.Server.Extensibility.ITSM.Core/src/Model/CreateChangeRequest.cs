/*
 * Holds a change request's description and type, both set once in the constructor and read-only
 * afterwards.
 */
using System;

namespace Octopus.Server.Extensibility.ITSM.Core.Model
{
    public class CreateChangeRequest
    {
        public CreateChangeRequest(string description, string type)
        {
            Description = description;
            Type = type;
        }

        public string Description { get; }
        public string Type { get; }
    }
}
