/*
 * Makes items that the game refuses at portals portable by setting the teleport flag on their
 * shared item data, following server-synced settings. Plugin gathers three things as plain names:
 * the game's blocked items, smelter conversions and enabled recipes. It passes them to
 * TeleportRules.Allowed and opens each item in the returned set, recording it in opened. Every
 * Apply first re-closes everything in opened, so the rules are rebuilt from scratch whenever
 * settings change, the config syncs, ObjectDB or ZNetScene wakes, or the local player spawns.
 * TeleportRules works only on strings, with no game types.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace SmeltedTeleport
{
    /// <summary>
    /// Players must have the mod to join, with versions matching to the minor number.
    /// </summary>
    [BepInPlugin("local.valheim.smeltedteleport", "Smelted Teleport", "1.0.0")]
    [BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
    [Jotunn.Utils.NetworkCompatibility(Jotunn.Utils.CompatibilityLevel.ClientMustHaveMod, Jotunn.Utils.VersionStrictness.Minor)]
    public sealed class Plugin : BaseUnityPlugin
    {
        // Everything this mod changed, so that it can be put back when the mod stops.
        static readonly List<ItemDrop.ItemData.SharedData> opened = new List<ItemDrop.ItemData.SharedData>();

        /// <summary>
        /// Read again on every Apply, so a changed value takes effect on the next run.
        /// </summary>
        static ConfigEntry<bool> active;
        static ConfigEntry<bool> allowCrafted;
        static ConfigEntry<string> alsoAllow;
        static ConfigEntry<string> keepBlocked;

        static ManualLogSource log;
        /// <summary>
        /// The last text logged, so repeated runs with the same outcome log only once.
        /// </summary>
        static string lastReport;

        Harmony harmony;

        void Awake()
        {
            log = Logger;
            active = Bind("General", "Enabled", true, "Let smelted metals through portals. Raw ore and scrap stay blocked.");
            allowCrafted = Bind("Rules", "AllowAlloys", true, "Also let through blocked items crafted from metals that pass, such as Bronze.");
            alsoAllow = Bind("Rules", "AlsoAllow", "", "Extra item prefab names to let through, separated by commas. Example: DragonEgg");
            keepBlocked = Bind("Rules", "KeepBlocked", "", "Item prefab names to keep blocked whatever the other rules say, separated by commas. Example: BlackMetal");

            harmony = new Harmony("local.valheim.smeltedteleport");
            // Installs the nested postfix classes below, which rerun Apply as the game builds its
            // item and prefab lists.
            harmony.PatchAll(typeof(Plugin).Assembly);
            SynchronizationManager.OnConfigurationSynchronized += OnSynchronized;
            Config.SettingChanged += OnSettingChanged;
            Logger.LogInfo("Smelted metals may use portals; raw ore may not.");
            // Usually returns early here, because ObjectDB and ZNetScene do not exist yet; the
            // patches run it again later.
            Apply();
        }

        void OnDestroy()
        {
            SynchronizationManager.OnConfigurationSynchronized -= OnSynchronized;
            Config.SettingChanged -= OnSettingChanged;
            harmony?.UnpatchSelf();
            // Puts back the flag on every item this mod opened, so the game's own rules hold
            // again.
            foreach (var item in opened) item.m_teleportable = false;
            opened.Clear();
        }

        // Jotunn gives a client the server's value. A value the admin edits later arrives the same way.
        static void OnSynchronized(object sender, Jotunn.Utils.ConfigurationSynchronizationEventArgs args)
        {
            Apply();
        }

        static void OnSettingChanged(object sender, SettingChangedEventArgs args)
        {
            Apply();
        }

        // Only an admin edits these settings. Jotunn then sends the server's value to every client.
        ConfigEntry<T> Bind<T>(string section, string key, T value, string description)
        {
            return Config.Bind(section, key, value,
                new ConfigDescription(description + " On a server with this mod, the server's value applies.",
                    null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
        }

        /// <summary>
        /// Runs from events and game postfixes, so a failure is logged instead of being thrown into
        /// the caller.
        /// </summary>
        static void Apply()
        {
            try { ApplyRules(); }
            catch (Exception e) { log.LogWarning("Could not apply portal rules: " + e); }
        }

        static void ApplyRules()
        {
            // Closing first makes items opened by an earlier run show up as blocked again below,
            // so a rule that is turned off really removes them.
            foreach (var item in opened) item.m_teleportable = false;
            opened.Clear();

            var objects = ObjectDB.instance;
            var scene = ZNetScene.instance;
            // Leaves everything closed until both lists exist; a later postfix or spawn will call
            // this again.
            if (objects == null || scene == null || objects.m_items == null) return;

            if (!active.Value)
            {
                Report("Disabled; portals follow the game's own rules.");
                return;
            }

            // Everything the game says portals must refuse.
            var blocked = new Dictionary<string, ItemDrop.ItemData.SharedData>(TeleportRules.NameComparer);
            foreach (GameObject prefab in objects.m_items)
            {
                if (prefab == null) continue;
                var shared = prefab.GetComponent<ItemDrop>()?.m_itemData?.m_shared;
                // Items the game already lets through are skipped, so only blocked items can ever
                // be changed or recorded.
                if (shared == null || shared.m_teleportable) continue;
                blocked[prefab.name] = shared;
            }

            // Which items a station turns into which others.
            var conversions = new List<KeyValuePair<string, string>>();
            foreach (GameObject prefab in scene.m_prefabs)
            {
                if (prefab == null) continue;
                // The station itself, or a child of it.
                var smelter = prefab.GetComponentInChildren<Smelter>(true);
                if (smelter == null || smelter.m_conversion == null) continue;
                foreach (var change in smelter.m_conversion)
                {
                    if (change == null || change.m_from == null || change.m_to == null) continue;
                    // Only the output matters to the rules; the input, such as an ore, is never
                    // opened by a conversion.
                    conversions.Add(new KeyValuePair<string, string>(change.m_from.gameObject.name, change.m_to.gameObject.name));
                }
            }

            // What each enabled recipe makes, and what it needs.
            var recipes = new List<KeyValuePair<string, List<string>>>();
            if (objects.m_recipes != null)
            {
                foreach (Recipe recipe in objects.m_recipes)
                {
                    // Disabled recipes are skipped, so they cannot make an alloy pass.
                    if (recipe == null || !recipe.m_enabled || recipe.m_item == null || recipe.m_resources == null) continue;
                    var needs = new List<string>();
                    foreach (var need in recipe.m_resources)
                    {
                        if (need != null && need.m_resItem != null) needs.Add(need.m_resItem.gameObject.name);
                    }
                    recipes.Add(new KeyValuePair<string, List<string>>(recipe.m_item.gameObject.name, needs));
                }
            }

            var names = TeleportRules.ParseNames(alsoAllow.Value);
            var allowed = TeleportRules.Allowed(blocked.Keys, conversions, recipes,
                allowCrafted.Value, names, TeleportRules.ParseNames(keepBlocked.Value));

            var nowOpen = new List<string>();
            var stillBlocked = new List<string>();
            foreach (var entry in blocked)
            {
                if (!allowed.Contains(entry.Key))
                {
                    stillBlocked.Add(entry.Key);
                    continue;
                }
                // Changes the shared data object itself, which is why it is recorded and reset
                // before the next run or on destroy.
                entry.Value.m_teleportable = true;
                opened.Add(entry.Value);
                nowOpen.Add(entry.Key);
            }
            nowOpen.Sort(StringComparer.Ordinal);
            stillBlocked.Sort(StringComparer.Ordinal);

            var report = "Portals now accept: " + List(nowOpen) + ". Still blocked: " + List(stillBlocked) + ".";
            // Lists AlsoAllow entries that matched no blocked item, such as a misspelt name or one
            // the game already allows.
            var unknown = names.FindAll(name => !blocked.ContainsKey(name));
            if (unknown.Count > 0) report += " AlsoAllow names that are not blocked items: " + List(unknown) + ".";
            Report(report);
        }

        static string List(List<string> names)
        {
            // An empty list reads as "nothing", so the report never shows a blank gap.
            return names.Count == 0 ? "nothing" : string.Join(", ", names);
        }

        static void Report(string report)
        {
            if (report == lastReport) return;
            lastReport = report;
            log.LogInfo(report);
        }

        // Run after the game has built its lists.
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        static class ItemsPatch
        {
            [HarmonyPostfix, HarmonyPriority(Priority.Last)]
            static void Postfix() { Apply(); }
        }

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        static class CopyPatch
        {
            [HarmonyPostfix, HarmonyPriority(Priority.Last)]
            static void Postfix() { Apply(); }
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        static class StationsPatch
        {
            [HarmonyPostfix, HarmonyPriority(Priority.Last)]
            static void Postfix() { Apply(); }
        }

        [HarmonyPatch(typeof(Player), "OnSpawned")]
        static class SpawnPatch
        {
            /// <summary>
            /// Another player spawning does not trigger a rerun; only the local player does.
            /// </summary>
            [HarmonyPostfix]
            static void Postfix(Player __instance) { if (__instance == Player.m_localPlayer) Apply(); }
        }
    }

    // What a portal may accept, written down once so that it can be tested without the game.
    // Names are prefab names: "SwordIron" for an iron sword.
    internal static class TeleportRules
    {
        /// <summary>
        /// One comparer for every set, so all name matching ignores case.
        /// </summary>
        internal static readonly StringComparer NameComparer = StringComparer.OrdinalIgnoreCase;

        // Of the blocked items, accepted: every item a station turns into, whatever AlsoAllow lists,
        // and, if allowed, any recipe whose blocked ingredients are all already accepted.
        internal static HashSet<string> Allowed(IEnumerable<string> blocked,
            IEnumerable<KeyValuePair<string, string>> conversions,
            IEnumerable<KeyValuePair<string, List<string>>> recipes,
            bool allowCrafted, IEnumerable<string> alsoAllow, IEnumerable<string> keepBlocked)
        {
            // The candidates: only names in this set can ever be returned.
            var candidates = new HashSet<string>(blocked, NameComparer);
            var allowed = new HashSet<string>(NameComparer);
            var kept = new HashSet<string>(keepBlocked, NameComparer);

            foreach (var change in conversions)
                if (change.Value != null && candidates.Contains(change.Value)) allowed.Add(change.Value);
            foreach (var name in alsoAllow)
                if (candidates.Contains(name)) allowed.Add(name);
            // Removed before alloying too, so a kept item never counts as an allowed ingredient.
            foreach (var name in keepBlocked) allowed.Remove(name);

            // Crafted from metals that already pass, such as bronze. Repeated until nothing changes.
            if (allowCrafted)
            {
                // Each pass can allow items that later recipes need, so passes repeat until one
                // adds nothing. This always ends, because allowed only grows and never exceeds
                // candidates.
                bool grew = true;
                while (grew)
                {
                    grew = false;
                    foreach (var recipe in recipes)
                    {
                        var made = recipe.Key;
                        // Recipes for items that are already portable, already allowed, or kept
                        // blocked, are passed over.
                        if (made == null || recipe.Value == null || !candidates.Contains(made) || allowed.Contains(made) || kept.Contains(made)) continue;
                        bool madeFromAllowed = false, madeOnlyFromAllowed = true;
                        foreach (var needed in recipe.Value)
                        {
                            // An ingredient that was never blocked, such as wood, counts neither
                            // way; a blocked one that is not allowed disqualifies the recipe.
                            if (allowed.Contains(needed)) madeFromAllowed = true;
                            else if (candidates.Contains(needed)) madeOnlyFromAllowed = false;
                        }
                        // If Bronze needs Copper and Tin and both are allowed, Bronze is added; a
                        // recipe with no blocked ingredients at all is not. Add returns false for
                        // an item already present, so grew stays false only when a pass changes
                        // nothing.
                        if (madeFromAllowed && madeOnlyFromAllowed) grew |= allowed.Add(made);
                    }
                }
            }

            return allowed;
        }

        // "this, that" -> [ "this", "that" ]. Empty or missing text is no names.
        internal static List<string> ParseNames(string text)
        {
            var names = new List<string>();
            if (text == null) return names;
            // Commas, semicolons and all whitespace separate names, and empty pieces are dropped,
            // so "A, B;;C" gives A, B and C. Duplicates are kept.
            foreach (string piece in text.Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                names.Add(piece);
            return names;
        }
    }
}
