/*
 * Hooks into YamlDotNet deserialization to pick a concrete type for scalars that would otherwise
 * become object. Only plain, untagged scalars are considered. They are tested in turn against the
 * boolean, integer and float patterns. The first match sets the type and returns true, and
 * anything else is left unchanged with false.
 */
using System;
using System.Text.RegularExpressions;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.TypeConverters
{
    /// <summary>
    /// Ensure simple Scalar nodes are interpreted correctly when deserializing YAML.
    /// Plain (unquoted) scalars without a tag are resolved as booleans,
    /// integers or floats when they look like one.
    /// </summary>
    partial class ScalarNodeTypeResolver: INodeTypeResolver
    {
        bool INodeTypeResolver.Resolve(NodeEvent nodeEvent, ref Type currentType)
        {
            // Only applies when the target type is object, so properties with a declared type are
            // untouched.
            if (currentType == typeof(object) &&
                nodeEvent is Scalar nodeEventAsScalar)
            {
                if (nodeEventAsScalar.Style == ScalarStyle.Plain &&
                    (nodeEventAsScalar.Tag.IsEmpty || string.IsNullOrWhiteSpace(nodeEventAsScalar.Tag.Value)) &&
                    BooleanRegex().IsMatch(nodeEventAsScalar.Value))
                {
                    currentType = typeof(bool);
                    return true;
                }

                // Integers are tested before floats because every integer string also matches the
                // float pattern. Without that order, "42" would resolve to float.
                if (nodeEventAsScalar.Style == ScalarStyle.Plain &&
                    (nodeEventAsScalar.Tag.IsEmpty || string.IsNullOrWhiteSpace(nodeEventAsScalar.Tag.Value)) &&
                    IntegerRegex().IsMatch(nodeEventAsScalar.Value))
                {
                    currentType = typeof(int);
                    return true;
                }

                if (nodeEventAsScalar.Style == ScalarStyle.Plain &&
                    (nodeEventAsScalar.Tag.IsEmpty || string.IsNullOrWhiteSpace(nodeEventAsScalar.Tag.Value)) &&
                    FloatRegex().IsMatch(nodeEventAsScalar.Value))
                {
                    currentType = typeof(float);
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Only lower-case true and false match here, so "True" or "yes" are not resolved as
        /// booleans.
        /// </summary>
        [GeneratedRegex("^(true|false)$", RegexOptions.IgnorePatternWhitespace)]
        internal static partial Regex BooleanRegex();
        
        /// <summary>
        /// One optional leading zero is allowed before a nonzero digit, so "-07" matches while
        /// "007" and "00" do not. "0" alone matches.
        /// </summary>
        [GeneratedRegex("^-?(0|0?[1-9][0-9]*)$", RegexOptions.IgnorePatternWhitespace)]
        internal static partial Regex IntegerRegex();

        /// <summary>
        /// Whitespace in the pattern is ignored. It matches forms such as "1.5", "2." and
        /// "-0.5e-3", but not ".5" or "01.5".
        /// </summary>
        [GeneratedRegex(@"^-? ( 0 | [1-9] [0-9]* ) ( \. [0-9]* )? ( [eE] [-+]? [0-9]+ )?$", RegexOptions.IgnorePatternWhitespace)]
        internal static partial Regex FloatRegex();
    }
}
