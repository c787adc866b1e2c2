/*
 * Does the part of BepInEx and the game, on the stand-ins in stubs/, and no more: loads the plug-in, wakes
 * a small world, hands the command line's Section.Key=Value settings over as the server's, spawns the
 * local player, and prints what portals accept, then unloads the plug-in and prints it again.
 */
using System;
using Jotunn.Managers;
using SmeltedTeleport;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        // As BepInEx loads a plug-in.
        var plugin = new GameObject("BepInEx").AddComponent<Plugin>();
        var objects = World.Build(out var scene);
        objects.gameObject.SetActive(true);
        scene.gameObject.SetActive(true);
        SynchronizationManager.ReceiveFromServer(plugin.Config, args);
        Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer.OnSpawned();
        Console.WriteLine("Teleportable: " + string.Join(", ", World.Teleportable(objects)));
        UnityEngine.Object.Destroy(plugin);
        Console.WriteLine("Teleportable after unloading: " + string.Join(", ", World.Teleportable(objects)));
    }
}
