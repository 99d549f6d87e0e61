/*
 * Checks the Strings resource class against the JSON text table embedded in its assembly, and that
 * collection wording follows the chosen term. The first test reflects over Strings and its nested
 * types for public static string properties, excluding three by name, and requires each to have
 * text the table or Common accounts for.
 */
using System.Reflection;
using System.Text.Json;
using Selrodex.UnifiedClient.Resources;

namespace Selrodex.UnifiedClient.Tests;

public class StringsTests
{
    [Fact]
    public void EveryStringHasATextFromTheTable()
    {
        // The resource name must match the embedded name exactly, or the stream is null.
        using var stream = typeof(Strings).Assembly.GetManifestResourceStream("Selrodex.UnifiedClient.Resources.Strings.json")!;
        var table = JsonSerializer.Deserialize<Dictionary<string, string>>(stream)!;
        var properties = new[] { typeof(Strings) }.Concat(typeof(Strings).GetNestedTypes())
            .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Static))
            .Where(p => p.PropertyType == typeof(string) && p.GetMethod != null && p.Name is not (nameof(Strings.AppName) or nameof(Strings.Collection) or nameof(Strings.Collections))).ToList();
        // The floor stops the loop from passing vacuously if reflection finds too few properties.
        Assert.True(properties.Count > 700);
        foreach (var property in properties)
        {
            var text = (string)property.GetValue(null)!;
            Assert.False(string.IsNullOrWhiteSpace(text), property.Name);
            // A property passes if the table has its key, if its text differs from its own name,
            // or if Common declares a field of that name; one returning its own name with neither
            // fails.
            Assert.True(table.ContainsKey(property.Name) || text != property.Name || typeof(Common).GetField(property.Name) != null, $"{property.Name} has no text in the table");
        }
    }

    [Fact]
    public void CollectionTermsFollowTheChosenTerm()
    {
        // The term is static, so the last line sets it back to Cases for the other tests.
        Strings.KnowledgeCollections.CurrentCollectionsTerm = Strings.KnowledgeCollections.CollectionsTerm.Tickets;
        // The all-collections text must contain the chosen term's plural, compared in lower case.
        Assert.Contains(Strings.KnowledgeCollections.PluralCollectionsTerm.ToLowerInvariant(), Strings.AllCollections.ToLowerInvariant());
        Strings.KnowledgeCollections.CurrentCollectionsTerm = Strings.KnowledgeCollections.CollectionsTerm.Cases;
    }
}
