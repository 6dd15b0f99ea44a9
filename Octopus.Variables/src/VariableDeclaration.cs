/*
 * Holds one variable: its Id, name, value, type, scope, prompt and description. All setters are
 * protected, so callers change a declaration by editing a `VariableDeclarationBuilder` copy and
 * building a new instance. The constructors differ in how they set Id: some generate a new GUID,
 * the JSON constructor takes it as given, and the `VariableType` overload leaves it null. There
 * are two notions of sameness. `Equals`/`GetHashCode` compare every field. `IsEquivalent` differs
 * only in how it compares prompts. Sensitivity is not stored separately; it is read from `Type`.
 */
using System;
using Newtonsoft.Json;
using Octopus.Data.Model;
using Octopus.Data.Model.Cloning;
using Octopus.CoreUtilities.Extensions;
using Octopus.Data.Model.Equatable;

namespace Octopus.Variables
{
    [GenerateIEquatable]
    [GenerateIDeepCloneable]
    public class VariableDeclaration : INamed, IDeepCloneable<VariableDeclaration>, IEquatable<VariableDeclaration>
    {
        const string? DefaultDescriptionValue = null;
        /// <summary>
        /// `String` is the type used when none is given; `ShouldSerializeType` also leaves it out
        /// of JSON.
        /// </summary>
        private static readonly VariableType DefaultTypeValue = VariableType.String;

        /// <summary>
        /// Each declaration made this way gets a new GUID as its Id.
        /// </summary>
        public VariableDeclaration() : this(Guid.NewGuid().ToString())
        {
        }

        public ScopeSpecification Scope { get; protected set; } = new ScopeSpecification();

        VariableDeclaration(string? id)
        {
            Id = id;
        }

        /// <summary>
        /// Used by Json.NET. A missing type becomes `String` and a missing scope becomes empty. The
        /// Id is used exactly as given, even if null.
        /// </summary>
        [JsonConstructor]
        public VariableDeclaration(string? id, string name, string? value, VariableType? type = null, ScopeSpecification? scope = null, VariablePromptOptions? prompt = null, string? description = null) : this(id)
        {
            Scope = scope ?? new ScopeSpecification();
            Name = name;
            Value = value;
            Type = type ?? DefaultTypeValue;
            Prompt = prompt;
            Description = description;
        }

        /// <summary>
        /// A null scope builder passes null on, and the target constructor replaces it with an
        /// empty scope.
        /// </summary>
        public VariableDeclaration(string name, string? value, bool isSensitive, ScopeSpecificationBuilder? scope, string? description = null) : this(name, value, isSensitive, scope?.Build(), description)
        {
        }

        /// <summary>
        /// This overload does not chain to this(), so Id stays null; a null scope is replaced with
        /// an empty one.
        /// </summary>
        public VariableDeclaration(string name, string? value, VariableType type, ScopeSpecification? scope, string? description = null)
        {
            Scope = scope ?? new ScopeSpecification();
            Name = name;
            Value = value;
            Type = type;
            Description = description;
        }

        /// <summary>
        /// Chains to the parameterless constructor for a new Id. This constructor can only produce
        /// type `Sensitive` or `String`.
        /// </summary>
        public VariableDeclaration(string name, string? value, bool isSensitive, ScopeSpecification? scope = null, string? description = null) : this()
        {
            Scope = scope ?? new ScopeSpecification();
            Name = name;
            Value = value;
            Type = isSensitive ? VariableType.Sensitive : VariableType.String;
            Description = description;
        }

        /// <summary>
        /// Only the text of `value` is used; its own sensitivity flag is ignored in favour of
        /// `isSensitive`.
        /// </summary>
        public VariableDeclaration(string name, PropertyValue? value, bool isSensitive) : this(name, value?.Value, isSensitive, (ScopeSpecification?)null)
        {
        }

        /// <summary>
        /// Sensitivity comes from `value`; a null `value` gives a non-sensitive declaration with a
        /// null value.
        /// </summary>
        public VariableDeclaration(string name, PropertyValue? value, ScopeSpecification? scope = null, string? description = null) : this(name, value?.Value, value?.IsSensitive ?? false, scope, description)
        {
        }
        
        public string Id { get; protected set; }

        public string Name { get; protected set; }

        public string? Description { get; protected set; } = DefaultDescriptionValue;
        /// <summary>
        /// Follows Json.NET's `ShouldSerialize*` convention: a null description is left out of the
        /// output.
        /// </summary>
        public bool ShouldSerializeDescription()
        {
            return Description != null;
        }

        /// <summary>
        /// A `String` type is left out of JSON. On deserialization the JSON constructor restores
        /// it, because a missing type defaults to `String`.
        /// </summary>
        public bool ShouldSerializeType()
        {
            return Type != DefaultTypeValue;
        }
        
        public string? Value { get; protected set; }

        public bool IsSensitive => Type == VariableType.Sensitive;

        public VariableType Type { get; protected set; }

        public VariablePromptOptions? Prompt { get; protected set; }

        /// <summary>
        /// Does this variable have a prompt associated with it
        /// </summary>
        public bool IsPrompted => Prompt != null;

        /// <summary>
        /// Masks the value only when it is non-null and sensitive, e.g. `Password = ******** in
        /// {Scope}`.
        /// </summary>
        public override string ToString()
        {
            if (Value != null && IsSensitive)
                return $"{Name} = ******** in {Scope}";

            return $"{Name} = {Value} in {Scope}";
        }

        /// <summary>
        /// The builder starts from this declaration's current state, Id included.
        /// </summary>
        public VariableDeclarationBuilder Builder()
        {
            return new VariableDeclarationBuilder(this);
        }

        /// <summary>
        /// The new Id is assigned before `modifications` runs, so the callback can still replace
        /// it.
        /// </summary>
        public VariableDeclaration Duplicate(Action<VariableDeclarationBuilder>? modifications = null)
        {
            var duplicate = new VariableDeclarationBuilder(this);
            duplicate.NewId();
            modifications?.Invoke(duplicate);
            return duplicate.Build();
        }

        /// <summary>
        /// Keeps the original Id, so the result equals the source unless `modifications` changes
        /// something.
        /// </summary>
        public VariableDeclaration DuplicateWithId(Action<VariableDeclarationBuilder>? modifications = null)
        {
            var duplicate = new VariableDeclarationBuilder(this);
            modifications?.Invoke(duplicate);
            return duplicate.Build();
        }

        /// <summary>
        /// Differs from `Equals` only in comparing prompts with
        /// `VariablePromptOptions.IsEquivalent`. Names are compared ordinally and case-sensitively,
        /// whereas the collection's replace helpers ignore case.
        /// </summary>
        public bool IsEquivalent(VariableDeclaration? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return string.Equals(Id, other.Id)
                   && string.Equals(Name, other.Name)
                   && string.Equals(Description, other.Description)
                   && string.Equals(Value, other.Value)
                   && Type == other.Type
                   && VariablePromptOptions.IsEquivalent(Prompt, other.Prompt)
                   && Scope.Equals(other.Scope);
        }

        /// <summary>
        /// Used by `DeepClone`. The prompt and scope get their own copies; the strings and the
        /// `VariableType` instance are shared.
        /// </summary>
        protected VariableDeclaration(VariableDeclaration source)
        {
            Id = source.Id;
            Name = source.Name;
            Description = source.Description;
            Value = source.Value;
            Type = source.Type;
            Prompt = source.Prompt?.DeepClone();
            Scope = source.Scope?.DeepClone();
        }

        public virtual VariableDeclaration DeepClone()
        {
            return new VariableDeclaration(this);
        }

        public virtual bool Equals(VariableDeclaration? other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (Id != other.Id)
                return false;
            if (Name != other.Name)
                return false;
            if (Description != other.Description)
                return false;
            if (Value != other.Value)
                return false;
            if (Type != other.Type)
                return false;
            // The static `object.Equals` handles a null on either side before calling
            // `VariablePromptOptions.Equals`.
            if (!Equals(Prompt, other.Prompt))
                return false;
            if (!Equals(Scope, other.Scope))
                return false;
            return true;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as VariableDeclaration);
        }

        /// <summary>
        /// Only non-null fields are fed into the hash. The fields are the same ones `Equals`
        /// compares.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            if (Id != null)
            {
                hashCode.Add(Id);
            }

            if (Name != null)
            {
                hashCode.Add(Name);
            }

            if (Description != null)
            {
                hashCode.Add(Description);
            }

            if (Value != null)
            {
                hashCode.Add(Value);
            }

            if (Type != null)
            {
                hashCode.Add(Type);
            }

            if (Prompt != null)
            {
                hashCode.Add(Prompt);
            }

            if (Scope != null)
            {
                hashCode.Add(Scope);
            }

            return hashCode.ToHashCode();
        }
    }

    /// <summary>
    /// Mutable working copy of a declaration: set any field, then call `Build` to get a new
    /// `VariableDeclaration`.
    /// </summary>
    public class VariableDeclarationBuilder
    {
        /// <summary>
        /// A null scope builder becomes an empty one, so `Build` always has a scope to build.
        /// </summary>
        [JsonConstructor]
        public VariableDeclarationBuilder(string? id, string name, string? value, VariableType type, ScopeSpecificationBuilder? scope = null, VariablePromptOptions? prompt = null, string? description = null)
        {
            Id = id;
            Scope = scope ?? new ScopeSpecificationBuilder();
            Name = name;
            Value = value;
            Type = type;
            Prompt = prompt;
            Description = description;
        }

        public VariableDeclarationBuilder(VariableDeclaration variable)
        {
            Id = variable.Id;
            Name = variable.Name;
            Value = variable.Value;
            // The builder gets its own editable scope, and the prompt is cloned, so edits here do
            // not reach the source declaration.
            Scope = variable.Scope.Builder();
            Prompt = variable.Prompt?.DeepClone();
            Type = variable.Type;
            Description = variable.Description;
            IsSensitive = variable.IsSensitive;
        }

        public string? Id { get; set; }
        public string Name { get; set; }
        public string? Value { get; set; }

        public string? Description { get; set; }

        public VariableType Type { get; set; }
        public VariablePromptOptions? Prompt { get; set; }
        public ScopeSpecificationBuilder Scope { get; set; }

        public bool IsSensitive { get; set; }

        public VariableDeclarationBuilder NewId()
        {
            Id = Guid.NewGuid().ToString();
            return this;
        }

        public VariableDeclarationBuilder SetName(string name)
        {
            Name = name;
            return this;
        }

        /// <summary>
        /// Stores the value's `ToString()`, e.g. `SetValue(42)` stores `"42"`; null stays null.
        /// </summary>
        public VariableDeclarationBuilder SetValue<TKey>(TKey value)
        {
            Value = value?.ToString();
            return this;
        }

        public VariableDeclarationBuilder RemoveScope(ScopeField field)
        {
            Scope.Remove(field);
            return this;
        }

        /// <summary>
        /// Replaces the whole scope builder, discarding any earlier scope edits made through this
        /// builder.
        /// </summary>
        public VariableDeclarationBuilder SetScope(ScopeSpecification specification)
        {
            Scope = new ScopeSpecificationBuilder(specification);
            return this;
        }

        public VariableDeclarationBuilder SetScopeValue(ScopeField field, ScopeValue scopeValue)
        {
            Scope[field] = scopeValue;
            return this;
        }

        public VariableDeclarationBuilder SetType(VariableType type)
        {
            Type = type;
            return this;
        }

        /// <summary>
        /// Builds the scope afresh on each call, so calling twice yields two separate declarations
        /// with the same Id.
        /// </summary>
        public VariableDeclaration Build()
        {
            return new VariableDeclaration(Id, Name, Value, Type, Scope.Build(), Prompt, Description);
        }
    }
}
