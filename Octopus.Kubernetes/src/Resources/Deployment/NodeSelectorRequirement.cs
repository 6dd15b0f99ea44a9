/*
 * Holds a node selector requirement and the term that groups such requirements, with each getter
 * passing its stored field through a helper and the validity checks kept out of YAML. HasValues on
 * both types reads those getters, so members the helpers reduce to null make an object report
 * itself empty.
 */
using Octopus.Kubernetes.Util;
using System.Collections.Generic;
using System.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.TypeConverters;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class NodeSelectorRequirement : IHasValue
    {
        string? key;
        string? operatorValue;
        StringList? values;

        public string Key
        {
            get => key.GetTrimmedOrNullField();
            set => key = value;
        }

        /// <summary>
        /// Splits the key on '/' and checks every segment, so "example.com/zone" is tested as two
        /// parts; a null key is invalid.
        /// </summary>
        [YamlIgnore]
        public bool KeyValid => Key?.Split('/').All(a => a.IsVariableOrRegex(ResourceValidation.LabelKeyRegex)) ?? false;

        public string Operator
        {
            get => operatorValue.GetTrimmedOrNullField();
            set => operatorValue = value;
        }

        [YamlIgnore]
        public bool OperatorValid => Operator.IsVariableOrFixedOption("In", "NotIn", "Gt", "Lt", "Exists", "DoesNotExist");

        public StringList? Values
        {
            get => values.NullTrimmedCollectionWithWhitespace()?.Map(v => new StringList(v));
            set => values = value;
        }

        /// <summary>
        /// Values are required only for In, NotIn, Gt and Lt, matched case-sensitively; any other
        /// operator, including null, passes.
        /// </summary>
        [YamlIgnore]
        public bool ValuesValid => Operator is not ("In" or "NotIn" or "Gt" or "Lt") || Values is not null;

        public bool HasValues() => Key is not null || Operator is not null || Values is not null;
    }

    class NodeSelectorTerm : IHasValue
    {
        IEnumerable<NodeSelectorRequirement>? matchExpressions;

        public IEnumerable<NodeSelectorRequirement>? MatchExpressions
        {
            get => matchExpressions.NullCollectionWithNoValues();
            set => matchExpressions = value;
        }

        public bool HasValues() => MatchExpressions is not null;
    }
}
