/*
 * One label selector requirement made of a key, an operator and a list of values. The strings are
 * trimmed on read and become null when empty. Values are hidden for operators that take none. The
 * YamlIgnore flags check each part without blocking serialization.
 */
using Octopus.Kubernetes.Util;
using System.Collections.Generic;
using System.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.TypeConverters;
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources
{
    class LabelSelectorRequirement : IHasValue
    {
        private string? operatorValue;
        private string? key;
        private IEnumerable<string>? values;

        public string? Key
        {
            get => key.GetTrimmedOrNullField();
            set => key = value;
        }

        [YamlIgnore]
        public bool KeyValid => Key?.Split('/').All(a => a.IsVariableOrRegex(ResourceValidation.LabelKeyRegex)) == true;

        public string? Operator
        {
            get => operatorValue.GetTrimmedOrNullField();
            set => operatorValue = value;
        }

        /// <summary>
        /// Only the four listed operators or a variable are accepted.
        /// </summary>
        [YamlIgnore]
        public bool OperatorValid => Operator.IsVariableOrFixedOption("In", "NotIn", "Exists", "DoesNotExist");

        public StringList? Values
        {
            // For Exists and DoesNotExist no values are emitted, even if some were set. Other
            // operators get the trimmed list wrapped in a StringList.
            get => Operator != "Exists" && Operator != "DoesNotExist"
                ? values.NullTrimmedCollectionWithWhitespace()?.Map(v => new StringList(v))
                : null;
            set => values = value;
        }

        /// <summary>
        /// In and NotIn must have values; every other operator passes.
        /// </summary>
        [YamlIgnore]
        public bool ValuesValid => (Operator != "In" && Operator != "NotIn") || Values != null;

        public bool HasValues()
        {
            // Reads through the getters, so blank parts and hidden values do not count.
            return Values != null || Operator != null || Key != null;
        }
    }
}
