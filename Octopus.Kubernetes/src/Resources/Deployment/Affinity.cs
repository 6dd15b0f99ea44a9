/*
 * Turns three lists of form rows into the Kubernetes nodeAffinity, podAffinity and podAntiAffinity
 * blocks of a pod spec. The row lists are hidden from YAML. Each computed property rebuilds its
 * block from them on every read. Rows whose Type is "Required" become hard scheduling terms, rows
 * whose Type is "Preferred" become weighted terms, and rows with any other Type are skipped. A
 * block that HasValues rejects reads as null, and HasValues on Affinity itself reads all three
 * blocks. PodAffinityUi holds one row and keeps its In and Exists match lists apart until the
 * builders join them.
 */
using System.Collections.Generic;
using System.Linq;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.TypeConverters;

// ReSharper disable once CheckNamespace

namespace Octopus.Kubernetes.Resources.Deployment
{
    class Affinity : IHasValue
    {
        /// <summary>
        /// Matched exactly and case-sensitively against PodAffinityUi.Type, so a row whose Type
        /// equals neither string, or is null, produces no term in any block.
        /// </summary>
        readonly string preferredType = "Preferred";
        readonly string requiredType = "Required";

        /// <summary>
        /// Required rows fill NodeSelector.NodeSelectorTerms and Preferred rows fill the weighted
        /// list; when NodeAffinityUi is null both lists are null. The new object goes through Map
        /// to a lambda that returns null when HasValues is false, so an empty block drops out of
        /// the serialized pod spec.
        /// </summary>
        public NodeAffinity? NodeAffinity => new NodeAffinity
                                             {
                                                 PreferredDuringSchedulingIgnoredDuringExecution = PreferredSchedulingTermFromPodAffinityUi(NodeAffinityUi),
                                                 RequiredDuringSchedulingIgnoredDuringExecution = new NodeSelector
                                                                                                  {
                                                                                                      NodeSelectorTerms =
                                                                                                          NodeSelectorPodAffinityUi(NodeAffinityUi)
                                                                                                  }
                                             }
                                                 .Map(n => n.HasValues() ? n : null);

        /// <summary>
        /// Built the same way as NodeAffinity but from PodAffinityUi, producing label-selector
        /// terms with a topology key and namespaces. A new object is built on each read, so two
        /// reads give two instances.
        /// </summary>
        public PodAffinity? PodAffinity => new PodAffinity
                                           {
                                               PreferredDuringSchedulingIgnoredDuringExecution = WeightedPodAffinityTermFromPodAffinityUi(PodAffinityUi),
                                               RequiredDuringSchedulingIgnoredDuringExecution = PodAffinityTermFromPodAffinityUi(PodAffinityUi)
                                           }
                                               .Map(n => n.HasValues() ? n : null);

        /// <summary>
        /// Same mapping as PodAffinity, fed from PodAntiAffinityUi, so one row shape serves both
        /// attraction and repulsion.
        /// </summary>
        public PodAntiAffinity? PodAntiAffinity => new PodAntiAffinity
                                                   {
                                                       PreferredDuringSchedulingIgnoredDuringExecution =
                                                           WeightedPodAffinityTermFromPodAffinityUi(PodAntiAffinityUi),
                                                       RequiredDuringSchedulingIgnoredDuringExecution = PodAffinityTermFromPodAffinityUi(PodAntiAffinityUi)
                                                   }
                                                       .Map(n => n.HasValues() ? n : null);

        /// <summary>
        /// The three row lists are input only: YamlIgnore keeps them out of the output, which
        /// carries only the computed blocks above.
        /// </summary>
        [YamlDotNet.Serialization.YamlIgnore]
        public IEnumerable<PodAffinityUi>? PodAffinityUi { get; set; }

        [YamlDotNet.Serialization.YamlIgnore]
        public IEnumerable<PodAffinityUi>? PodAntiAffinityUi { get; set; }

        [YamlDotNet.Serialization.YamlIgnore]
        public IEnumerable<PodAffinityUi>? NodeAffinityUi { get; set; }

        /// <summary>
        /// Each call rebuilds all three blocks and runs their HasValues checks. The nullable
        /// results are compared to true, so a dropped block counts as false.
        /// </summary>
        public bool HasValues() => PodAffinity?.HasValues() == true || PodAntiAffinity?.HasValues() == true || NodeAffinity?.HasValues() == true;

        /// <summary>
        /// Converts Required rows into node selector terms, one term per row. Each row's In and
        /// Exists matches are joined with Union, which compares items by KeyValueOption equality.
        /// Each match becomes a requirement whose Operator comes from the match's Value. Option is
        /// split on commas: "a,b" gives "a" and "b", which then go through
        /// NullTrimmedCollectionWithWhitespace and are wrapped in a StringList. Exists matches
        /// arrive without Option, so the ?. leaves their Values null. The query is lazy and runs
        /// only when the result is enumerated.
        /// </summary>
        IEnumerable<NodeSelectorTerm>? NodeSelectorPodAffinityUi(IEnumerable<PodAffinityUi>? podAffinityUi)
        {
            if (podAffinityUi == null)
                return null;

            return podAffinityUi
                   .Where(i => i.Type == requiredType)
                   .Select(i => new NodeSelectorTerm
                                {
                                    MatchExpressions = i.InMatch
                                                        .Union(i.ExistMatchCleaned)
                                                        .Select(l =>
                                                                    new NodeSelectorRequirement
                                                                    {
                                                                        Key = l.Key,
                                                                        Operator = l.Value,
                                                                        Values = l.Option
                                                                                  ?.Split(',')
                                                                                   .NullTrimmedCollectionWithWhitespace()
                                                                                   .Map(s => new StringList(s))
                                                                    })
                                });
        }

        /// <summary>
        /// Converts Preferred rows into weighted node terms. Weight is passed through as the row's
        /// string, and Preference holds the same match expressions that the required path builds.
        /// </summary>
        IEnumerable<PreferredSchedulingTerm>? PreferredSchedulingTermFromPodAffinityUi(IEnumerable<PodAffinityUi>? podAffinityUi)
        {
            if (podAffinityUi == null)
                return null;

            return podAffinityUi
                   .Where(i => i.Type == preferredType)
                   .Select(i => new PreferredSchedulingTerm
                                {
                                    Weight = i.Weight,
                                    Preference = new NodeSelectorTerm
                                                 {
                                                     MatchExpressions = i.InMatch
                                                                         .Union(i.ExistMatchCleaned)
                                                                         .Select(l =>
                                                                                     new NodeSelectorRequirement
                                                                                     {
                                                                                         Key = l.Key,
                                                                                         Operator = l.Value,
                                                                                         Values = l.Option
                                                                                                   ?.Split(',')
                                                                                                    .NullTrimmedCollectionWithWhitespace()
                                                                                                    .Map(s => new StringList(s))
                                                                                     })
                                                 }
                                });
        }

        /// <summary>
        /// Converts Preferred rows into weighted pod terms for either affinity or anti-affinity.
        /// NamespaceList is split on commas and passed through NullTrimmedCollectionWithWhitespace,
        /// and TopologyKey is copied. Match expressions are built as in the node path but
        /// materialized with ToArray per row, so each selector holds a fixed array once its term is
        /// created.
        /// </summary>
        IEnumerable<WeightedPodAffinityTerm>? WeightedPodAffinityTermFromPodAffinityUi(IEnumerable<PodAffinityUi>? podAffinityUi)
        {
            if (podAffinityUi == null)
                return null;

            return podAffinityUi.Where(i => i.Type == preferredType)
                                .Select(i => new WeightedPodAffinityTerm
                                             {
                                                 Weight = i.Weight,
                                                 PodAffinityTerm = new PodAffinityTerm
                                                                   {
                                                                       Namespaces = i.NamespaceList?.Split(',')
                                                                                     .NullTrimmedCollectionWithWhitespace(),
                                                                       TopologyKey = i.TopologyKey,
                                                                       LabelSelector = new LabelSelector
                                                                                       {
                                                                                           MatchExpressions = i.InMatch.Union(i.ExistMatchCleaned)
                                                                                                               .Select(l => new LabelSelectorRequirement
                                                                                                                            {
                                                                                                                                Key = l.Key,
                                                                                                                                Operator = l.Value,
                                                                                                                                Values = l.Option
                                                                                                                                          ?.Split(',')
                                                                                                                                           .NullTrimmedCollectionWithWhitespace()
                                                                                                                                           .Map(s => new StringList(s))
                                                                                                                            })
                                                                                                               .ToArray()
                                                                                       }
                                                                   }
                                             });
        }

        /// <summary>
        /// Converts Required rows into unweighted pod terms, handling namespaces, topology key and
        /// label selector the same way as the weighted path. Null input gives null, while input
        /// with no Required rows gives an empty sequence.
        /// </summary>
        IEnumerable<PodAffinityTerm>? PodAffinityTermFromPodAffinityUi(IEnumerable<PodAffinityUi>? podAffinityUi)
        {
            if (podAffinityUi == null)
                return null;

            return podAffinityUi.Where(i => i.Type == requiredType)
                                .Select(i => new PodAffinityTerm
                                             {
                                                 Namespaces = i.NamespaceList?.Split(',')
                                                               .NullTrimmedCollectionWithWhitespace(),
                                                 TopologyKey = i.TopologyKey,
                                                 LabelSelector = new LabelSelector
                                                                 {
                                                                     MatchExpressions = i.InMatch.Union(i.ExistMatchCleaned)
                                                                                         .Select(l => new LabelSelectorRequirement
                                                                                                      {
                                                                                                          Key = l.Key,
                                                                                                          Operator = l.Value,
                                                                                                          Values = l.Option
                                                                                                                    ?.Split(',')
                                                                                                                     .NullTrimmedCollectionWithWhitespace()
                                                                                                                     .Map(s => new StringList(s))
                                                                                                      })
                                                                                         .ToArray()
                                                                 }
                                             });
        }
    }

    /// <summary>
    /// One form row describing a scheduling rule. Affinity reads Type, Weight, TopologyKey,
    /// NamespaceList and the match lists; which of them matter depends on whether the row feeds a
    /// node or a pod block and whether it is Required or Preferred.
    /// </summary>
    class PodAffinityUi
    {
        /// <summary>
        /// Backing stores for the match lists. ExistMatch and ExistMatchCleaned share existsMatch,
        /// so setting either one replaces the same list.
        /// </summary>
        IEnumerable<KeyValueOption>? inMatch;
        IEnumerable<KeyValueOption>? existsMatch;

        public string? Type { get; set; }
        public string? Weight { get; set; }
        public string? TopologyKey { get; set; }
        public string? NamespaceList { get; set; }

        /// <summary>
        /// Replace makes Json.NET assign a newly created list through the setter instead of adding
        /// items to the one the getter returns.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
        public IEnumerable<KeyValueOption> InMatch
        {
            // Affinity calls Union on this getter with no null check, relying on
            // EmptyNullEnumerable when no list was set.
            get => inMatch.EmptyNullEnumerable();
            set => inMatch = value;
        }

        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
        public IEnumerable<KeyValueOption> ExistMatch
        {
            get => existsMatch.EmptyNullEnumerable();
            set => existsMatch = value;
        }

        [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
        public IEnumerable<KeyValueOption> ExistMatchCleaned
        {
            // Projects each Exists match into a new KeyValueOption with only Key and Value,
            // dropping Option so the resulting requirement gets no Values. A fresh projection is
            // made on each read.
            get => ExistMatch.Select(i => new KeyValueOption
                                          {
                                              // When passing in a JSON string for exists op the option isn't required
                                              Key = i.Key,
                                              Value = i.Value
                                          });
            set => existsMatch = value;
        }
    }
}
