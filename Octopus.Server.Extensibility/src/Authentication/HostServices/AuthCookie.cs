/*
 * An immutable cookie description whose name, value and expiry time are all set by the constructor
 * and then only read.
 */
using System;

namespace Octopus.Server.Extensibility.Authentication.HostServices
{
    public class AuthCookie
    {
        public AuthCookie(string name, string value, DateTimeOffset expires)
        {
            Name = name;
            Value = value;
            Expires = expires;
        }

        public string Name { get; }
        public string Value { get; }
        public DateTimeOffset Expires { get; }
    }
}
