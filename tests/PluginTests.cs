/*
 * Drives the plug-in through the stub game the way a session would: loading it, waking the world,
 * changing settings, syncing, spawning and unloading. Each test then checks which items portals
 * accept and what was logged. The constructor resets the statics that the plug-in and the stub
 * game keep, and sends console output to a buffer so each test reads only its own log. Wake
 * activates the built world, after which the rules are in effect. Dispose destroys the plug-in.
 */
using System;
using System.IO;
using System.Reflection;
using Jotunn.Managers;
using SmeltedTeleport;
using UnityEngine;
using Xunit;

// The plug-in keeps its state in statics, so all of its tests are in this one class, which xunit runs
// one test at a time, and each ends by destroying the plug-in.
public sealed class PluginTests : IDisposable
{
    readonly StringWriter log = new StringWriter();
    readonly Plugin plugin;
    readonly ObjectDB objects;
    readonly ZNetScene scene;

    // Each test stands for a new game: no world yet and no report remembered; the plug-in is loaded as
    // BepInEx loads it, and the world is built but not yet awake.
    public PluginTests()
    {
        // The stub logger writes through Console, so Contains and EndsWith see only what this test
        // logged.
        Console.SetOut(log);
        ObjectDB.instance = null;
        ZNetScene.instance = null;
        // Sets the plug-in's private static lastReport to null by reflection, so a report kept
        // from an earlier test cannot change what this one logs.
        typeof(Plugin).GetField("lastReport", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // The host object is active, so the plug-in's Awake runs now, before the world exists.
        plugin = new GameObject("BepInEx").AddComponent<Plugin>();
        objects = World.Build(out scene);
    }

    public void Dispose() => UnityEngine.Object.Destroy(plugin);

    [Fact]
    public void LoadOpensSmeltedMetalsAndAlloysOnly()
    {
        // BronzeNails is made from Bronze, but its recipe is disabled, so the expected report
        // lists it as still blocked.
        objects.m_items.Add(World.Item("BronzeNails", false));
        World.Recipe(objects, "BronzeNails", "Bronze").m_enabled = false;
        Wake();
        // SwordIron and Wood were open from the start. Copper and Tin come from the smelter, Iron
        // from the furnace's child smelter, and Bronze from the recipe made of the two.
        Assert.Equal(new[] { "Bronze", "Copper", "Iron", "SwordIron", "Tin", "Wood" }, World.Teleportable(objects));
        Assert.Contains("[Info: Smelted Teleport] Portals now accept: Bronze, Copper, Iron, Tin. Still blocked: BronzeNails, CopperOre, DragonEgg, IronScrap, TinOre.", log.ToString());
    }

    [Fact]
    public void EachSettingChangeRerunsTheRulesFromScratch()
    {
        Wake();
        // Each BoxedValue change fires SettingChanged. Every list after a change matches the rules
        // rerun with all the settings so far: for example, KeepBlocked=Iron closes Iron while
        // DragonEgg from AlsoAllow stays open.
        plugin.Config["Rules", "AllowAlloys"].BoxedValue = "false";
        Assert.Equal(new[] { "Copper", "Iron", "SwordIron", "Tin", "Wood" }, World.Teleportable(objects));
        plugin.Config["Rules", "AlsoAllow"].BoxedValue = "DragonEgg, Nope";
        Assert.Equal(new[] { "Copper", "DragonEgg", "Iron", "SwordIron", "Tin", "Wood" }, World.Teleportable(objects));
        Assert.Contains("AlsoAllow names that are not blocked items: Nope.", log.ToString());
        plugin.Config["Rules", "KeepBlocked"].BoxedValue = "Iron";
        Assert.Equal(new[] { "Copper", "DragonEgg", "SwordIron", "Tin", "Wood" }, World.Teleportable(objects));
        plugin.Config["General", "Enabled"].BoxedValue = "false";
        Assert.Equal(new[] { "SwordIron", "Wood" }, World.Teleportable(objects));
        Assert.EndsWith("[Info: Smelted Teleport] Disabled; portals follow the game's own rules." + Environment.NewLine, log.ToString());
    }

    [Fact]
    public void SyncCopyAndLocalSpawnRerunTheRules()
    {
        Wake();
        var reported = log.ToString();
        var other = new GameObject("Other").AddComponent<Player>();
        Player.m_localPlayer = new GameObject("Local").AddComponent<Player>();
        // Another player's spawn leaves Copper closed; only the local player's spawn reruns the
        // rules.
        Assert.False(Reruns(other.OnSpawned));
        Assert.True(Reruns(Player.m_localPlayer.OnSpawned));
        Assert.True(Reruns(() => SynchronizationManager.ReceiveFromServer(plugin.Config, new string[0])));
        // After the copy, objects holds the other world's items, whose Copper starts closed, so
        // true shows the rules ran on the copied list.
        Assert.True(Reruns(() => objects.CopyOtherDB(World.Build(out _))));
        // Reruns that reach the same result add nothing to the log.
        Assert.Equal(reported, log.ToString());
    }

    [Fact]
    public void UnloadPutsBackEveryFlagAndRemovesThePatches()
    {
        Wake();
        UnityEngine.Object.Destroy(plugin);
        Assert.Equal(new[] { "SwordIron", "Wood" }, World.Teleportable(objects));
        // A world built and woken after unloading keeps the game's own flags, so no patch runs any
        // more.
        var later = World.Build(out _);
        later.gameObject.SetActive(true);
        Assert.Equal(new[] { "SwordIron", "Wood" }, World.Teleportable(later));
    }

    [Fact]
    public void FailureWhileApplyingIsLoggedNotThrown()
    {
        // With no prefab list, applying throws a NullReferenceException, which must be caught and
        // logged as a warning.
        scene.m_prefabs = null;
        Wake();
        Assert.Contains("[Warning: Smelted Teleport] Could not apply portal rules: System.NullReferenceException", log.ToString());
    }

    void Wake()
    {
        objects.gameObject.SetActive(true);
        scene.gameObject.SetActive(true);
    }

    // Closes Copper behind the plug-in's back; only a rerun opens it again.
    bool Reruns(Action action)
    {
        World.Shared(objects, "Copper").m_teleportable = false;
        action();
        return World.Shared(objects, "Copper").m_teleportable;
    }
}
