// Drives the plug-in as the loader and the game do: one test a job of ../shared/JOBS.md, then the
// rules they rest on.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using TrophyDropChance;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// xUnit builds a new instance for each test, so each test gets its own temporary folder and host.
/// Configs.Trophies, Paths.ConfigPath and ZNetScene.instance are static and shared, which is why
/// parallel runs are turned off for the whole assembly.
/// </summary>
public class JobTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private readonly GameObject host = new("host");
    private readonly GameObject trophyBoar = Item("TrophyBoar", ItemDrop.ItemData.ItemType.Trophy);
    private ZNetScene scene;

    public JobTests()
    {
        // Load must come after this, so the plug-in's config file is created in this test's
        // folder.
        Paths.ConfigPath = folder;
    }

    /// <summary>
    /// Assert.Single fails unless exactly one trophy record exists, which is the TrophyBoar drop of
    /// the one creature in the scene.
    /// </summary>
    private static ConfigEntry<int> Setting => Assert.Single(Configs.Trophies).ConfigEntry;

    private static float Chance => Assert.Single(Configs.Trophies).CharacterDrop.m_chance;

    private static GameObject Item(string name, ItemDrop.ItemData.ItemType type)
    {
        GameObject item = new(name);
        item.AddComponent<ItemDrop>().m_itemData.m_shared.m_itemType = type;
        return item;
    }

    private static CharacterDrop Creature(params (GameObject Item, float Chance)[] drops)
    {
        CharacterDrop characterDrop = new GameObject("Boar").AddComponent<CharacterDrop>();
        characterDrop.m_drops.AddRange(drops.Select(drop => new CharacterDrop.Drop { m_prefab = drop.Item, m_chance = drop.Chance }));
        return characterDrop;
    }

    private void Load(string savedText = null)
    {
        // The file name must match the path the plug-in's base constructor opens, and the header
        // puts the saved lines in the section the plug-in binds.
        if (savedText != null) File.WriteAllText(Path.Combine(folder, "TrophyDropChance.cfg"), "[Trophies (drop in percentage)]\n" + savedText);
        host.AddComponent(typeof(Configs).Assembly.GetTypes().Single(type => type.GetCustomAttribute<BepInPlugin>() != null));
    }

    private void Wake()
    {
        GameObject sceneObject = new("_NetScene");
        // As in the example host, ZNetScene wakes only after the prefab list is filled.
        sceneObject.SetActive(false);
        scene = sceneObject.AddComponent<ZNetScene>();
        scene.m_prefabs.AddRange([Creature((trophyBoar, 0.1f), (Item("LeatherScraps", ItemDrop.ItemData.ItemType.Material), 1f)).gameObject, trophyBoar]);
        sceneObject.SetActive(true);
    }

    private void DestroyScene()
    {
        Object.Destroy(scene.gameObject);
        scene = null;
    }

    public void Dispose()
    {
        // Tests that already destroyed the scene set it to null, so it is not destroyed a second
        // time.
        if (scene != null) DestroyScene();
        // A host that was already destroyed has no components left, so this second Destroy does
        // nothing.
        Object.Destroy(host);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void LoadPatchesAndUnloadRemovesThePatches()
    {
        Load();
        Wake();
        Assert.Single(Configs.Trophies);
        DestroyScene();
        Object.Destroy(host);
        Wake();
        Assert.Empty(Configs.Trophies);
    }

    [Fact]
    public void EachTrophyDropGetsAnAdminOnlyPercentSetting()
    {
        Load();
        Wake();
        Assert.Equal(new ConfigDefinition("Trophies (drop in percentage)", "TrophyBoar"), Setting.Definition);
        // The default 10 is the scene's drop chance of 0.1 expressed as a percent.
        Assert.Equal(10, Setting.Value);
        Assert.Contains(Setting.Description.Tags, tag => tag is ConfigurationManagerAttributes { IsAdminOnly: true });
        Setting.Value = 150;
        // The setting's range clamps 150 down to 100 before the value is stored.
        Assert.Equal(100, Setting.Value);
    }

    [Fact]
    public void SavedValueIsAppliedAtTheWake()
    {
        Load("TrophyBoar = 40\n");
        Wake();
        Assert.Equal(40, Setting.Value);
        // A saved 40 percent becomes a drop chance of 0.4.
        Assert.Equal(0.4f, Chance);
    }

    [Fact]
    public void ChanceFollowsTheSetting()
    {
        Load();
        Wake();
        Setting.Value = 25;
        Assert.Equal(0.25f, Chance);
    }

    [Fact]
    public void ZeroRemovesTheTrophyFromEveryDropList()
    {
        Load();
        Wake();
        CharacterDrop spawnedLater = Creature((trophyBoar, 1f));
        Setting.Value = 50;
        // Exactly one entry at 50 shows that the later creature keeps its own chance of 1; only a
        // setting of 0 empties its list.
        Assert.Single(spawnedLater.GenerateDropList());
        Setting.Value = 0;
        Assert.Empty(spawnedLater.GenerateDropList());
    }

    [Fact]
    public void SceneReloadRebuildsTheRecordsOnceWithTheChangedValues()
    {
        Load();
        Wake();
        Setting.Value = 60;
        DestroyScene();
        Wake();
        // Single inside Setting shows the reload builds one record, not two, and that record keeps
        // 60 rather than going back to the default of 10.
        Assert.Equal(60, Setting.Value);
        Assert.Equal(0.6f, Chance);
    }

    [Fact]
    public void UnreadableSavedTextKeepsTheDefaultAndWarns()
    {
        TextWriter console = Console.Out;
        StringWriter output = new();
        // The Jotunn logger in this build writes to Console, so the warning is caught by
        // redirecting Console's output.
        Console.SetOut(output);
        Load("TrophyBoar = abc\n");
        Wake();
        // Console is restored before the asserts run, so a failing assert cannot leave later tests
        // writing into this buffer.
        Console.SetOut(console);
        Assert.Equal(10, Setting.Value);
        Assert.Contains("[Warning] Could not read the saved value of TrophyBoar", output.ToString());
    }

    [Fact]
    public void ChangeWithoutASceneIsAppliedAtTheNextWake()
    {
        Load();
        Wake();
        ConfigEntry<int> setting = Setting;
        DestroyScene();
        // With no scene loaded, the change is only stored. The next Wake turns 30 into a chance of
        // 0.3.
        setting.Value = 30;
        Wake();
        Assert.Equal(0.3f, Chance);
    }
}
