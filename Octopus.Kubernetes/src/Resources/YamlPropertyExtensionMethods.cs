/*
 * Shared string and collection helpers for Kubernetes resource properties. Normalisers trim text,
 * turn blank text into null or "", and turn empty collections into null, so an empty value reads
 * the same as an absent one. Validators check one trimmed value against a format, a range or a
 * fixed list. Each validator except IsEmptyOrNumber accepts any text containing "#{" as an
 * unevaluated variable expression. IsValidLabel combines several validators to check Kubernetes
 * label keys, including prefixed ones, and their values.
 */
using Octopus.Kubernetes.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Octopus.CoreUtilities.Extensions;
using Octopus.Kubernetes.TypeConverters;

namespace Octopus.Kubernetes.Resources;

internal static class YamlPropertyExtensionMethods
{
    /// <summary>
    /// "  80 " becomes "80"; "   " becomes null.
    /// </summary>
    public static string? GetTrimmedOrNullField(this string? value) => !string.IsNullOrWhiteSpace(value) ? value.Trim() : null;
    /// <summary>
    /// Only the prefix is checked, not the whole text, so "[1" passes and then fails in the JSON
    /// parser; anything else, including null or blanks, becomes "[]".
    /// </summary>
    /// <summary>The separator of the names in a step's enabled-features list.</summary>
    public const char FeatureDelimiter = ',';

    /// <summary>
    /// When the check passes, the original untrimmed text is returned, not the trimmed copy.
    /// </summary>
    public static string GetJsonArray(this string? value) => value.GetTrimmedOrNullField()?.StartsWith("[") ?? false ? value! : "[]";
    /// <summary>
    /// The same rule for JSON objects, falling back to "{}".
    /// </summary>
    public static string GetJsonObject(this string? value) => value.GetTrimmedOrNullField()?.StartsWith("{") ?? false ? value! : "{}";

    public static IDictionary<string, string> DeserializeJsonDictionary(this string? unevaluatedJson, Octopus.Server.Extensibility.Sashimi.Server.Contracts.Variables.IImmutableVariableDictionary? variables = null)
    {
        // With no variables, or when evaluation returns null, the raw text is kept.
        string Evaluate(string x) => variables?.EvaluateIgnoringErrors(x) ?? x;
        // Text not starting with "{" gives an empty dictionary. If two keys evaluate to the same
        // text, ToDictionary throws.
        return string.IsNullOrEmpty(unevaluatedJson) || !unevaluatedJson.Trim().StartsWith("{")
            ? new Dictionary<string, string>()
            : JsonConvert.DeserializeObject<Dictionary<string, string>>(unevaluatedJson!)!.ToDictionary(x => Evaluate(x.Key), x => Evaluate(x.Value));
    }
    
    /// <summary>
    /// Blank becomes "", so the validators below can call Contains and Length without null checks.
    /// </summary>
    public static string GetTrimmedOrEmptyField(this string? value) => !string.IsNullOrWhiteSpace(value) ? value.Trim() : "";
    /// <summary>
    /// Keeps null as null but leaves whitespace-only text as "".
    /// </summary>
    public static string? GetTrimmedField(this string? value) => value?.Trim();
    /// <summary>
    /// Does not trim, so IsVariableOrLessThanLength counts surrounding spaces.
    /// </summary>
    public static string GetEmptyField(this string? value) => value ?? "";

    /// <summary>
    /// Null when the collection is null or has no items, so callers can treat empty as absent.
    /// </summary>
    public static IEnumerable<T>? NullEmptyCollection<T>(this IEnumerable<T>? collection) => collection != null && collection.Any() ? collection : null;
    public static Dictionary<TKey, TValue>? NullEmptyDictionary<TKey, TValue>(this Dictionary<TKey, TValue>? collection) where TKey : notnull => collection != null && collection.Count != 0 ? collection : null;
    
    public static StringDictionary? NullEmptyDictionary(this StringDictionary? collection) => collection != null && collection.Count != 0 ? collection : null;
    /// <summary>
    /// Removes blank strings into a new list, so ["", " "] gives null.
    /// </summary>
    public static IEnumerable<string>? NullCollectionWithWhitespace(this IEnumerable<string>? collection) => collection?.Where(i => !string.IsNullOrWhiteSpace(i)).ToList() is { } values && values.Count != 0 ? values : null;
    /// <summary>
    /// Like the method above, but also trims the strings it keeps.
    /// </summary>
    public static IEnumerable<string>? NullTrimmedCollectionWithWhitespace(this IEnumerable<string>? collection) => collection?.Where(i => !string.IsNullOrWhiteSpace(i)).Select(i => i.Trim()).ToList() is { } values && values.Count != 0 ? values : null;
    /// <summary>
    /// Drops null items and gives null if nothing remains.
    /// </summary>
    public static IEnumerable<T>? NullCollectionWithNull<T>(this IEnumerable<T>? collection) => collection?.Where(i => i != null).ToList() is { } values && values.Count != 0 ? values : null;
    /// <summary>
    /// Also drops items whose HasValues is false.
    /// </summary>
    public static IEnumerable<T>? NullCollectionWithNoValues<T>(this IEnumerable<T>? collection) where T : IHasValue => collection?.Where(i => i != null && i.HasValues()).ToList() is { } values && values.Count != 0 ? values : null;
    /// <summary>
    /// Copies the entries that have non-blank keys; keys are not trimmed here.
    /// </summary>
    public static IDictionary<string, string>? NullDictionaryWithWhitespace(this IDictionary<string, string>? collection) => collection?.Where(d => !string.IsNullOrWhiteSpace(d.Key)).ToDictionary(d => d.Key, d => d.Value) is { } values && values.Count != 0 ? values : null;
    
    /// <summary>
    /// Turns null into an empty list so callers can enumerate without a null check.
    /// </summary>
    public static IEnumerable<T> EmptyNullEnumerable<T>(this IEnumerable<T>? collection) => collection ?? new List<T>(0);
    
    /// <summary>
    /// Keys that are equal after trimming make ToDictionary throw.
    /// </summary>
    public static IDictionary<string, TValue>? TrimDictionaryKeys<TValue>(this IDictionary<string, TValue>? collection) => collection?.ToDictionary(d => d.Key.Trim(), d => d.Value);
    public static IDictionary<string, string>? EmptyNullDictionaryValues(this IDictionary<string, string>? collection) => collection?.ToDictionary(d => d.Key, d => d.Value ?? string.Empty);

    /// <summary>
    /// "#{" anywhere counts, so "prefix-#{Var}" passes.
    /// </summary>
    public static bool IsEmptyOrVariable(this string? input)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        return emptyInput.Contains("#{") || emptyInput.Length == 0;
    }

    /// <summary>
    /// Compares the trimmed input case-sensitively with the allowed values.
    /// </summary>
    public static bool IsEmptyOrVariableOrFixedValue(this string? input, params string[] values)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        return emptyInput.Contains("#{") || values.Contains(emptyInput) || emptyInput.Length == 0;
    }

    /// <summary>
    /// Lower-cases both sides, so "Prefix" matches "prefix".
    /// </summary>
    public static bool IsEmptyOrVariableOrCaseInsensitiveFixedValue(this string? input, params string[] values)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        return emptyInput.Contains("#{") || values.Select(x => x.ToLower()).Contains(emptyInput.ToLower()) || emptyInput.Length == 0;
    }

    /// <summary>
    /// No range check: "-5" passes, while "3000000000" fails because it overflows int.
    /// </summary>
    public static bool IsEmptyVariableOrNumber(this string? input)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        return emptyInput.Contains("#{") || emptyInput.Length == 0 || int.TryParse(emptyInput, out _);
    }

    /// <summary>
    /// Unlike IsEmptyVariableOrRegex, empty input goes to the regex and passes only if the regex
    /// matches "".
    /// </summary>
    public static bool IsVariableOrRegex(this string? input, Regex regex)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        return emptyInput.Contains("#{") || regex.IsMatch(emptyInput);
    }

    public static bool IsEmptyVariableOrRegex(this string? input, Regex regex)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        return emptyInput.Contains("#{") || emptyInput.Length == 0 || regex.IsMatch(emptyInput);
    }
    
    /// <summary>
    /// Empty is not accepted unless "" is one of the options.
    /// </summary>
    public static bool IsVariableOrFixedOption(this string? input, params string[] options)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        return emptyInput.Contains("#{") || options.Contains(emptyInput);
    }
    
    public static bool IsVariableOrCaseInsensitiveFixedOption(this string? input, params string[] options)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        return emptyInput.Contains("#{") || options.Select(o => o.ToLower()).Contains(emptyInput.ToLower());
    }
    
    public static bool IsEmptyVariableOrCaseInsensitiveFixedOption(this string? input, params string[] options)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        return emptyInput.Contains("#{") || emptyInput.Length == 0 || options.Select(o => o.ToLower()).Contains(emptyInput.ToLower());
    }

    /// <summary>
    /// Raw length, including spaces, must be at most maxLength: with 63, 63 characters pass and 64
    /// fail.
    /// </summary>
    public static bool IsVariableOrLessThanLength(this string? input, int maxLength)
    {
        var emptyInput = input.GetEmptyField();
        return emptyInput.Contains("#{") || !(emptyInput.Length > maxLength);
    }

    /// <summary>
    /// Bounds are inclusive: with 1–65535, "0" fails and "65535" passes.
    /// </summary>
    public static bool IsEmptyVariableOrNumber(this string? input, int min, int max)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        return emptyInput.Contains("#{") || emptyInput.Length == 0 || (int.TryParse(emptyInput, out var number) && number <= max && number >= min);
    }

    public static bool IsVariableOrNumber(this string? input, int min, int max)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        return emptyInput.Contains("#{") || (int.TryParse(emptyInput, out var number) && number <= max && number >= min);
    }

    /// <summary>
    /// Accepts no variables, so "#{Port}" fails here.
    /// </summary>
    public static bool IsEmptyOrNumber(this string? input, int min, int max)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        return emptyInput.Length == 0 || (int.TryParse(emptyInput, out var number) && number <= max && number >= min);
    }

    /// <summary>
    /// Any non-integer passes as a name ("http"); integers must be in range, so "-5" fails with a
    /// minimum of 1.
    /// </summary>
    public static bool IsEmptyVariableNameOrNumber(this string? input, int min, int max)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        var isNumber = int.TryParse(emptyInput, out var number);

        if (emptyInput.Contains("#{") || emptyInput.Length == 0)
            return true;
        if (isNumber && (number <= max && number >= min))
            return true;
        return !isNumber;
    }

    /// <summary>
    /// Rejects only plain integers: "8080" fails, "web" passes.
    /// </summary>
    public static bool IsEmptyVariableOrName(this string? input)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        var isNumber = int.TryParse(emptyInput, out _);
        return emptyInput.Contains("#{") || emptyInput.Length == 0 || !isNumber;
    }

    public static bool IsEmptyVariableOrBool(this string? input)
    {
        var emptyInput = input.GetTrimmedOrEmptyField();
        // "true" and "False" pass; "yes" fails.
        return emptyInput.Contains("#{") || emptyInput.Length == 0 || bool.TryParse(emptyInput.ToLower(), out _);
    }

    public static bool IsValidLabel(this KeyValuePair<string, string> label)
    {
        // A key without "/" must match the key regex and be at most 63 characters; the value must
        // be at most 63 characters and match the value regex.
        if (!label.Key.Contains('/'))
            return label.Key.IsVariableOrRegex(ResourceValidation.LabelKeyRegex) && label.Key.IsVariableOrLessThanLength(63)
                                                                                && label.Value.IsVariableOrLessThanLength(63)
                                                                                && label.Value.IsVariableOrRegex(ResourceValidation.LabelValueRegex);

        // Splits the key at "/": for "a.b/app", Prefix is "a.b" and Name is "app".
        var k = label.Key.Split('/').Map(x => new { Prefix = x[0], Name = x[1] });
        // The prefix must match the host regex, be at most 253 characters and not exactly equal a
        // reserved prefix; the name and value follow the same rules as an unprefixed label.
        return k.Name.IsVariableOrRegex(ResourceValidation.LabelKeyRegex)
               && k.Name.IsVariableOrLessThanLength(63)
               && k.Prefix.IsVariableOrRegex(ResourceValidation.HostRegex)
               && k.Prefix.IsVariableOrLessThanLength(253)
               && !ResourceValidation.ReservedPrefixes.Contains(k.Prefix)
               && label.Value.IsVariableOrLessThanLength(63)
               && label.Value.IsVariableOrRegex(ResourceValidation.LabelValueRegex);
    }
}
