/*
 * Checks variable handling: choosing the value of each name for a scope scenario, slicing a
 * collection by scenario, tenant tag rules, the catalogue of special variables, typed variable
 * expansion and evaluation of values that reference others. A fixed set of three tags, two in one
 * tag set and one in another, backs every tag lookup through FixedTagTesterFactory.
 */
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Extensions;
using Octopus.Server.MessageContracts.Features.TagSets;
using Octopus.Server.MessageContracts.Features.Tenants;
using Octopus.Variables;
using Octopus.Variables.Special;

namespace Octopus.Tests;

public class Part028VariablesTests
{
    /// <summary>
    /// West and East share one tag set and Gold is alone in another; scopes name tags by canonical
    /// name, while scenarios and some rules use the id.
    /// </summary>
    static readonly TenantTag West = new("TagSets-1/Tags-1".ToTagCanonicalId(), "Region/West".ToTagCanonicalName());
    static readonly TenantTag East = new("TagSets-1/Tags-2".ToTagCanonicalId(), "Region/East".ToTagCanonicalName());
    static readonly TenantTag Gold = new("TagSets-2/Tags-3".ToTagCanonicalId(), "Tier/Gold".ToTagCanonicalName());

    /// <summary>
    /// Serves the same fixed tags to sync and async lookups, so no tag store is needed.
    /// </summary>
    class FixedTagTesterFactory(params TenantTag[] tags) : BaseTagTesterFactory
    {
        protected override AllTags AllTags() => new(tags);
        protected override Task<AllTags> AllTagsAsync(CancellationToken cancellationToken) => Task.FromResult(AllTags());
    }

    static readonly FixedTagTesterFactory Tags = new(West, East, Gold);

    /// <summary>
    /// A declaration with no scope applies in any scenario where no scoped one outranks it.
    /// </summary>
    static VariableDeclaration Variable(string name, string value, ScopeSpecificationBuilder? scope = null)
        => new(name, value, false, scope ?? new ScopeSpecificationBuilder());

    /// <summary>
    /// Sets all three fields, so each scenario has an environment, a role and a tenant tag.
    /// </summary>
    static ScopeScenario Scenario(string environment, string role, string tag)
        => new(new ScopeSpecificationBuilder().Set(ScopeField.Environment, environment).Set(ScopeField.Role, role).Set(ScopeField.TenantTag, tag));

    [Fact]
    public void SelectKeepsTheHighestRankedValueThatAppliesForEachName()
    {
        // Five entries under Url and one under lowercase url; staging-too shares the rank of
        // staging because it is scoped only by environment, with Environments-1 among its two.
        var variables = new VariableCollection
        {
            Variable("Url", "default"),
            Variable("Url", "production", new ScopeSpecificationBuilder().Set(ScopeField.Environment, "Environments-2")),
            Variable("Url", "staging", new ScopeSpecificationBuilder().Set(ScopeField.Environment, "Environments-1")),
            Variable("Url", "staging-west", new ScopeSpecificationBuilder().Set(ScopeField.Environment, "Environments-1").Set(ScopeField.TenantTag, "Region/West")),
            Variable("Url", "staging-web", new ScopeSpecificationBuilder().Set(ScopeField.Environment, "Environments-1").Set(ScopeField.Role, "web")),
            Variable("url", "staging-too", new ScopeSpecificationBuilder().Set(ScopeField.Environment, "Environments-1", "Environments-3")),
        };

        // Role outranks tenant tag, which outranks environment; the scenario names the tag by id, the scope by name.
        Assert.Equal("staging-web", variables.ToDictionary(Scenario("Environments-1", "WEB", West.Id), Tags).Get("Url"));
        // Role db matches no scoped role, so the West tag entry is the best that applies.
        Assert.Equal("staging-west", variables.ToDictionary(Scenario("Environments-1", "db", West.Id), Tags).Get("Url"));
        // A tie in rank keeps the first in list order; names compare without case.
        Assert.Equal("staging", variables.ToDictionary(Scenario("Environments-1", "db", East.Id), Tags).Get("URL"));
        // Nothing scoped applies: the unscoped default does; an unknown name has no value.
        var dictionary = variables.ToDictionary(Scenario("Environments-4", "db", East.Id), Tags);
        // Environments-4 appears in no scope.
        Assert.Equal("default", dictionary.Get("Url"));
        Assert.Null(dictionary.Get("Missing"));
    }

    [Fact]
    public void SliceDropsOnlyWhatTheScenarioExcludes()
    {
        var variables = new VariableCollection
        {
            Variable("Url", "default"),
            Variable("Url", "production", new ScopeSpecificationBuilder().Set(ScopeField.Environment, "Environments-2")),
            Variable("Url", "staging-web", new ScopeSpecificationBuilder().Set(ScopeField.Environment, "Environments-1").Set(ScopeField.Role, "web")),
        };
        // Sets only the environment, so production is excluded by its environment while
        // staging-web's role scope meets an unset field.
        var environmentOnly = new ScopeScenario(new ScopeSpecificationBuilder().Set(ScopeField.Environment, "Environments-1"));

        // A field the scenario leaves unset (Role) excludes nothing in a slice, but does not apply in a selection.
        Assert.Equal(["default", "staging-web"], variables.Slice(environmentOnly, Tags).Select(v => v.Value));
        Assert.Equal(["default"], variables.Select(environmentOnly, Tags).Select(v => v.Value));
    }

    [Fact]
    public void TagRulesAreAnyWithinATagSetAndAllAcrossTagSets()
    {
        // Each rule string may be a tag id or canonical name; the set is built from their
        // canonical forms.
        IReadOnlySet<TagCanonicalIdOrName> Rules(params string[] rules) => rules.Select(r => r.ToTagCanonicalIdOrName()).ToReferenceCollection();

        var westGold = Tags.For([West, Gold]);
        // East or West meets the Region set and Gold's id meets the Tier set, so both tag sets are
        // satisfied.
        Assert.True(westGold.AreRulesSatisfied(Rules("Region/East", "Region/West", "TagSets-2/Tags-3")));
        // An empty rule set is satisfied.
        Assert.True(westGold.AreRulesSatisfied(Rules()));
        // A Region rule of East alone fails, as the tester holds West.
        Assert.False(westGold.AreRulesSatisfied(Rules("Region/East")));
        // Naming Tier/Gold as well adds a second tag set that West alone cannot meet.
        Assert.False(Tags.For([West]).AreRulesSatisfied(Rules("Region/West", "Tier/Gold")));
        // A tag that is not among the known tags is not satisfied.
        Assert.False(westGold.AreRulesSatisfied(Rules("Unknown/Tag")));

        var tenant1 = "Tenants-1".ToTenantId();
        // Tenant 1 names its tag by canonical name and tenant 2 by id; both forms resolve against
        // the same fixed tags.
        var tenants = Tags.TenantTagTesterFor(new TenantTags(tenant1, ["Region/West"]), new TenantTags("Tenants-2".ToTenantId(), [East.Id]), null!);
        Assert.True(tenants.HasTenant);
        // Every tenant must satisfy the tag rules.
        Assert.False(tenants.AreRulesSatisfied(Rules("Region/West")));
        // With East in the rule too, tenant 2 matches through East and tenant 1 through West.
        Assert.True(tenants.AreRulesSatisfied(Rules("Region/West", "Region/East")));
        // Naming only some of the tenants is not a direct match.
        Assert.False(tenants.AreRulesSatisfied(new ReferenceCollection<TenantId>([tenant1]), Rules()));
        // A tester holding just one tenant, named in full, does match directly.
        Assert.True(Tags.TenantTagTesterFor(new TenantTags(tenant1, [])).AreRulesSatisfied(new ReferenceCollection<TenantId>([tenant1]), Rules()));
        // An unscoped rule holds unless untenanted ones are blocked for a tenant.
        Assert.True(tenants.AreRulesSatisfied(Rules()));
        // Blocking untenanted rules fails the empty rule set while the tester holds tenants.
        Assert.False(tenants.AreRulesSatisfied(Rules(), blockUntenanted: true));
        // A tester with no tenants is not affected by blockUntenanted.
        Assert.True(Tags.TenantTagTesterFor().AreRulesSatisfied(Rules(), blockUntenanted: true));
    }

    class Contributor : IContributeSpecialVariables
    {
        /// <summary>
        /// One visible variable with a deprecated alias and one hidden variable, so the collector's
        /// lists can be told apart by binding behaviour.
        /// </summary>
        public IEnumerable<ActionSpecialVariable> GetSpecialVariables() =>
        [
            new("Octopus.Action.Custom.Thing", BindingBehaviour.Visible, "Octopus.Custom.OldThing"),
            new("Octopus.Action.Custom.Internal", BindingBehaviour.Hidden),
        ];
    }

    [Fact]
    public void CollectorListsTheCatalogueWithContributedVariables()
    {
        var collector = new SpecialVariableCollector([new Contributor()]);

        var all = collector.GetAllSpecialVariables().Select(v => v.Name).ToList();
        // The full list comes back sorted by name.
        Assert.Equal(all.Order(), all);
        Assert.Contains(SpecialVariables.Machine.Name, all);
        Assert.Contains("Octopus.Action.Custom.Internal", all);
        // Not every name in SpecialVariables is in the catalogue: the email action type name is
        // left out.
        Assert.DoesNotContain(SpecialVariables.Action.Email.ActionTypeName, all);

        // The binding list keeps visible variables, contributed ones included, and drops hidden
        // ones and the template id.
        var forBinding = collector.GetSpecialVariablesForBinding();
        Assert.Contains("Octopus.Action.Custom.Thing", forBinding);
        Assert.Contains(SpecialVariables.Action.Package.FeedId, forBinding);
        Assert.DoesNotContain("Octopus.Action.Custom.Internal", forBinding);
        Assert.DoesNotContain(SpecialVariables.Action.Template.Id, forBinding);

        // Deprecated alias names are listed beside current names, both built-in aliases and the
        // one given by the contributor.
        var names = collector.GetAllSpecialVariableNamesIncludingDeprecatedAliases();
        Assert.Contains(SpecialVariables.Action.Package.NuGetFeedId, names);
        Assert.Contains("Octopus.Custom.OldThing", names);
        Assert.Contains(collector.GetVariablesWithDeprecatedAliases(), v => v.Name == SpecialVariables.Action.Package.FeedId);
    }

    class CertificateExpander : IExpandVariables
    {
        /// <summary>
        /// Only certificate-typed variables whose value starts with "Certificates-" are expanded,
        /// each into one extra thumbprint variable.
        /// </summary>
        public bool ExpandsVariableType(VariableType variableType) => variableType == VariableType.Certificate;
        public bool CanExpand(string referencedEntityId) => referencedEntityId.StartsWith("Certificates-");
        public IReadOnlyList<(string propertyName, bool disallowVariableReferenceValues)> GetVariableReferencePropertiesToExpand(VariableType variableType) => [];
        public IEnumerable<VariableDeclaration> ExpandVariable(VariableDeclaration variable) => [Variable(variable.Name + ".Thumbprint", "AB12")];
    }

    [Fact]
    public void TypedVariablesExpandAndValuesEvaluateThroughOtherValues()
    {
        var variables = new VariableCollection
        {
            new VariableDeclaration("Variables-1", "Cert", "Certificates-1", VariableType.Certificate),
            Variable("NotACert", "Certificates-1"),
        };
        // NotACert holds the same value but is not certificate-typed, so only Cert gains a
        // variable, appended after the existing ones.
        variables.ExpandTypedVariables([new CertificateExpander()]);
        Assert.Equal(["Cert", "NotACert", "Cert.Thumbprint"], variables.Select(v => v.Name));

        // Url refers to Port, declared after it, so evaluation does not depend on declaration
        // order.
        var properties = new PropertiesDictionary
        {
            ["Host"] = new PropertyValue("web01"),
            ["Url"] = new PropertyValue("https://#{Host}:#{Port}/"),
            ["Port"] = new PropertyValue("8080"),
        };
        // The key lookup ignores case, and both references inside Url are replaced.
        Assert.Equal("https://web01:8080/", properties.GetAndEvaluate("url"));
        // A reference to a missing key stays in the text unchanged instead of failing.
        Assert.Equal("https://web01:8080/ #{Missing}", properties.Evaluate("#{Url} #{Missing}"));

        // Merged properties look up without case, the first value of a key kept; a typed declaration made without a scope has an empty one.
        var merged = new PropertiesDictionary(new Dictionary<string, PropertyValue> { ["Host"] = new("web01") }, new Dictionary<string, PropertyValue> { ["host"] = new("web02") });
        Assert.Equal("web01", merged["HOST"].Value);
        var unscoped = new VariableDeclaration("Cert", "Certificates-1", VariableType.Certificate, null);
        Assert.True(unscoped.Builder().Build().IsEquivalent(unscoped));
    }
}
