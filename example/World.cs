// A small world as the game would build it: the items, recipes and smelting stations of the start of
// the metal ages.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class World
{
    // Inactive until the caller activates it, so that Awake sees the lists filled.
    public static ObjectDB Build(out ZNetScene scene)
    {
        var objects = Inactive("ObjectDB").AddComponent<ObjectDB>();
        // Portals refuse these.
        foreach (var name in new[] { "CopperOre", "Copper", "TinOre", "Tin", "Bronze", "IronScrap", "Iron", "DragonEgg" })
            objects.m_items.Add(Item(name, false));
        objects.m_items.Add(Item("Wood", true));
        objects.m_items.Add(Item("SwordIron", true));
        Recipe(objects, "Bronze", "Copper", "Tin");
        Recipe(objects, "SwordIron", "Iron", "Wood");

        scene = Inactive("ZNetScene").AddComponent<ZNetScene>();
        scene.m_prefabs.Add(Station(objects, "CopperOre", "Copper", "TinOre", "Tin"));
        // The furnace's Smelter sits on a child object.
        var furnace = new GameObject("blastfurnace");
        Station(objects, "IronScrap", "Iron").transform.SetParent(furnace.transform);
        scene.m_prefabs.Add(furnace);
        return objects;
    }

    public static GameObject Item(string name, bool teleportable)
    {
        var item = new GameObject(name);
        item.AddComponent<ItemDrop>().m_itemData.m_shared.m_teleportable = teleportable;
        return item;
    }

    public static Recipe Recipe(ObjectDB objects, string made, params string[] needs)
    {
        var recipe = new Recipe { m_item = Find(objects, made) };
        recipe.m_resources = Array.ConvertAll(needs, need => new Recipe.Requirement { m_resItem = Find(objects, need) });
        objects.m_recipes.Add(recipe);
        return recipe;
    }

    public static ItemDrop.ItemData.SharedData Shared(ObjectDB objects, string name)
    {
        return Find(objects, name).m_itemData.m_shared;
    }

    // The names of the items a portal now accepts, in order.
    public static List<string> Teleportable(ObjectDB objects)
    {
        var names = new List<string>();
        foreach (var prefab in objects.m_items)
            if (prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_teleportable) names.Add(prefab.name);
        names.Sort(StringComparer.Ordinal);
        return names;
    }

    // A smelter that turns each name into the one after it.
    static GameObject Station(ObjectDB objects, params string[] fromTo)
    {
        var station = new GameObject("smelter");
        var smelter = station.AddComponent<Smelter>();
        for (int i = 0; i < fromTo.Length; i += 2)
            smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = Find(objects, fromTo[i]), m_to = Find(objects, fromTo[i + 1]) });
        return station;
    }

    static ItemDrop Find(ObjectDB objects, string name)
    {
        return objects.m_items.Find(prefab => prefab.name == name).GetComponent<ItemDrop>();
    }

    static GameObject Inactive(string name)
    {
        var host = new GameObject(name);
        host.SetActive(false);
        return host;
    }
}
