// Does the host's part: sets up the config folder, creates the plug-in as the loader does, builds
// a small game scene, prints the settings, chances and drop lists, and reloads the scene.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using TrophyDropChance;
using UnityEngine;
using Object = UnityEngine.Object;

// The plug-in's config file is opened in its base constructor, so this folder must be set before
// AddComponent creates the plug-in below.
Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "config");
Console.WriteLine("Config file: " + Path.Combine(Paths.ConfigPath, "TrophyDropChance.cfg"));

// Single throws unless exactly one type in the plug-in's assembly carries BepInPlugin.
Type pluginType = typeof(Configs).Assembly.GetTypes().Single(type => type.GetCustomAttribute<BepInPlugin>() != null);
GameObject loader = new("BepInEx_Manager");
// The loader object is active, so AddComponent wakes the plug-in at once, before any scene exists.
BaseUnityPlugin plugin = (BaseUnityPlugin)loader.AddComponent(pluginType);

GameObject Item(string name, ItemDrop.ItemData.ItemType type)
{
    GameObject item = new(name);
    item.AddComponent<ItemDrop>().m_itemData.m_shared.m_itemType = type;
    return item;
}

GameObject Creature(string name, params (GameObject Item, float Chance)[] drops)
{
    GameObject creature = new(name);
    creature.AddComponent<CharacterDrop>().m_drops.AddRange(drops.Select(drop => new CharacterDrop.Drop { m_prefab = drop.Item, m_chance = drop.Chance }));
    return creature;
}

GameObject trophyBoar = Item("TrophyBoar", ItemDrop.ItemData.ItemType.Trophy);
GameObject trophyNeck = Item("TrophyNeck", ItemDrop.ItemData.ItemType.Trophy);
GameObject[] prefabs =
[
    Creature("Boar", (trophyBoar, 0.1f), (Item("LeatherScraps", ItemDrop.ItemData.ItemType.Material), 1f)),
    Creature("Neck", (trophyNeck, 0.05f)),
    trophyBoar,
];

ZNetScene WakeScene()
{
    GameObject sceneObject = new("_NetScene");
    // The object stays inactive while the prefabs are added, so ZNetScene wakes only once
    // m_prefabs is full and whatever runs at that wake sees both creatures and the trophy.
    sceneObject.SetActive(false);
    ZNetScene scene = sceneObject.AddComponent<ZNetScene>();
    scene.m_prefabs.AddRange(prefabs);
    sceneObject.SetActive(true);
    return scene;
}

void Print(params GameObject[] creatures)
{
    Console.WriteLine($"{Configs.Trophies.Count} trophy records");
    foreach (Configs.Trophy trophy in Configs.Trophies)
    {
        Console.WriteLine($"  [{trophy.ConfigEntry.Definition.Section}] {trophy.ConfigEntry.Definition.Key} = {trophy.ConfigEntry.Value}; {trophy.Prefab.name} drops it at chance {trophy.CharacterDrop.m_chance}");
    }
    foreach (GameObject creature in creatures)
    {
        creature.TryGetComponent(out CharacterDrop characterDrop);
        // GenerateDropList rolls each drop with Random, so these lists can differ between runs; a
        // drop with chance 1 always appears.
        Console.WriteLine($"  {creature.name} drops: " + string.Join(", ", characterDrop.GenerateDropList().Select(drop => $"{drop.Key.name} x{drop.Value}")));
    }
}

ZNetScene scene = WakeScene();
// The range takes the two creatures and leaves out the bare trophy prefab, which has no
// CharacterDrop.
Print(prefabs[..2]);

if (args.Length > 0)
{
    // Each argument is read as key=percent, for example TrophyBoar=50; an argument without '=' or
    // with a non-number after it throws.
    foreach (string[] setting in args.Select(arg => arg.Split('=')))
    {
        // Binding the same section and key returns the existing entry, as for a config manager.
        plugin.Config.Bind(new ConfigDefinition("Trophies (drop in percentage)", setting[0]), 0, null).Value = int.Parse(setting[1]);
    }
    Console.WriteLine("After " + string.Join(" ", args) + ":");
    // BoarSpawnedLater is made after the wake and is not among the scene's prefabs, so its line
    // shows how the setting treats a creature the scene never listed.
    Print([.. prefabs[..2], Creature("BoarSpawnedLater", (trophyBoar, 1f))]);
}

// Destroying the scene object runs ZNetScene.OnDestroy, which clears instance; WakeScene then
// builds and wakes a fresh scene with the same prefabs.
Object.Destroy(scene.gameObject);
WakeScene();
Console.WriteLine("After the scene reload:");
// With no creatures passed, only the trophy records are printed.
Print();
Object.Destroy(plugin);
