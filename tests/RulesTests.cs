/*
 * Checks TeleportRules.Allowed and ParseNames directly, without the engine stubs. The helper at
 * the end turns short name lists into the ore-to-metal conversions and the
 * made-item-to-ingredients pairs that Allowed takes.
 */
using System.Collections.Generic;
using SmeltedTeleport;
using Xunit;

public sealed class RulesTests
{
    static readonly string[] None = new string[0];

    [Fact]
    public void AlsoAllowOpensOnlyBlockedNamesInAnyCase()
    {
        // "dragonegg" matches DragonEgg despite the case. Wood is not blocked, so it is left out
        // of the result.
        var allowed = Allowed(new[] { "DragonEgg" }, None, new string[0][], new[] { "dragonegg", "Wood" });
        Assert.True(allowed.SetEquals(new[] { "DragonEgg" }));
    }

    [Fact]
    public void AlloyingChainsWhateverTheRecipeOrder()
    {
        // The BronzeSpear recipe comes before the Bronze one, yet BronzeSpear still opens, and
        // Wood, which is not blocked, does not hold it back.
        var allowed = Allowed(new[] { "Copper", "Tin", "Bronze", "BronzeSpear" }, new[] { "Copper", "Tin" },
            new[] { new[] { "BronzeSpear", "Bronze", "Wood" }, new[] { "Bronze", "Copper", "Tin" } }, None);
        Assert.True(allowed.SetEquals(new[] { "Copper", "Tin", "Bronze", "BronzeSpear" }));
    }

    [Fact]
    public void RecipeWithNoBlockedOrAnUnallowedIngredientAddsNothing()
    {
        // Torch has no blocked ingredient, and Knife needs CopperOre, which stays blocked, so
        // neither opens.
        var allowed = Allowed(new[] { "Copper", "CopperOre", "Torch", "Knife" }, new[] { "Copper" },
            new[] { new[] { "Torch", "Wood" }, new[] { "Knife", "Copper", "CopperOre" } }, None);
        Assert.True(allowed.SetEquals(new[] { "Copper" }));
    }

    [Fact]
    public void KeptItemNeverCountsAsAnAllowedIngredient()
    {
        // Keeping Bronze blocked also keeps BronzeSpear closed, though its only blocked ingredient
        // would otherwise be allowed.
        var allowed = Allowed(new[] { "Copper", "Tin", "Bronze", "BronzeSpear" }, new[] { "Copper", "Tin" },
            new[] { new[] { "Bronze", "Copper", "Tin" }, new[] { "BronzeSpear", "Bronze", "Wood" } }, None, "Bronze");
        Assert.True(allowed.SetEquals(new[] { "Copper", "Tin" }));
    }

    [Fact]
    public void ParseNamesSplitsOnCommasSemicolonsAndWhitespace()
    {
        // Runs of separators and a trailing comma give no empty names.
        Assert.Equal(new[] { "A", "B", "C", "D" }, TeleportRules.ParseNames(" A, B;;C\tD\n,"));
        Assert.Empty(TeleportRules.ParseNames(null));
    }

    // Each smelted name is made from its ore; each recipe is written made item first.
    static HashSet<string> Allowed(string[] blocked, string[] smelted, string[][] recipes, string[] alsoAllow, params string[] keepBlocked)
    {
        var conversions = new List<KeyValuePair<string, string>>();
        // For example, "Copper" becomes the pair CopperOre to Copper.
        foreach (var name in smelted) conversions.Add(new KeyValuePair<string, string>(name + "Ore", name));
        var needs = new List<KeyValuePair<string, List<string>>>();
        foreach (var recipe in recipes) needs.Add(new KeyValuePair<string, List<string>>(recipe[0], new List<string>(recipe[1..])));
        return TeleportRules.Allowed(blocked, conversions, needs, true, alsoAllow, keepBlocked);
    }
}
