/*
 * Shapes registry credentials as a Docker auths map keyed by string. Auth base64-encodes the UTF-8
 * bytes of username:password, so "u" and "p" give "dTpw", and a null part concatenates as empty
 * text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Octopus.Kubernetes.Resources.DockerConfig
{
    internal class ConfigAuthValue
    {
        public string? Username { get; set; }
        public string? Password { get; set; }
        public string? Email { get; set; }
        public string Auth => Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password));
    }

    internal class DockerConfig
    {
        public Dictionary<string, ConfigAuthValue>? Auths { get; set; }
    }
}
