/*
 * Registers the plugin and its patches, then, when the game scene wakes, walks every prefab with a
 * drop list and binds an integer percent setting for each trophy drop. The game's original chance
 * becomes the default. Each setting is written back into its drop as a fraction at load and on
 * every later change. After a drop list is generated, trophies set to zero are removed outright.
 * The records are cleared when the scene is destroyed, so the next scene load rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Utils;
using UnityEngine;

namespace TrophyDropChance;

[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
[BepInDependency(Jotunn.Main.ModGuid)]
[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
internal class TrophyDropChance : BaseUnityPlugin
{
    public const string PluginGUID = "TrophyDropChance";
    public const string PluginName = "TrophyDropChance";
    public const string PluginVersion = "1.1.0";

    /// <summary>
    /// Reads a non-public store of entries that were in the file but not bound yet. It stays null
    /// if the property can't be found, and GetSavedConfigValue allows for that.
    /// </summary>
    private static readonly PropertyInfo orphanedEntriesProperty = typeof(ConfigFile).GetProperty("OrphanedEntries", BindingFlags.Instance | BindingFlags.NonPublic);

    private static Harmony harmony;

    private void Awake()
    {
	    Configs.SetupConfigs(Config);
	    harmony = Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), PluginGUID);
    }
    
    private void OnDestroy()
    {
	    harmony?.UnpatchSelf();
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    public static class ZNetScene_Awake_Patch
    {
	    public static void Postfix(ZNetScene __instance)
        {
            CreateTrophies(__instance);
        }
    }

    [HarmonyPatch(typeof(ZNetScene), "OnDestroy")]
    public static class ZNetScene_OnDestroy_Patch
    {
	    public static void Postfix(ZNetScene __instance)
        {
            // Without clearing, a later scene load would add a second set of records next to the
            // old ones.
            Configs.Trophies.Clear();
        }
    }

    private static void CreateTrophies(ZNetScene scene)
    {
        foreach (GameObject prefab in scene.m_prefabs)
        {
            if (prefab.TryGetComponent(out CharacterDrop characterDrop)) {
                foreach (CharacterDrop.Drop drop in characterDrop.m_drops)
                {
                    // Only drops whose item type is Trophy get a setting. For example, a chance of
                    // 0.1 rounds to a default of 10.
                    if (drop.m_prefab.TryGetComponent(out ItemDrop itemDrop) && itemDrop.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy)
                    {
                        Configs.Trophy trophy = new()
                        {
                            ConfigEntry = BindTrophyConfig(itemDrop.gameObject.name, Mathf.RoundToInt(drop.m_chance * 100)),
                            CharacterDrop = drop,
                            Prefab = prefab
                        };
                        Configs.Trophies.Add(trophy);
                    }
                }
            }
        }
        
        UpdateTrophies();
    }

    public static void UpdateTrophies()
    {
        // Changes made before a scene exists have nothing to update here. Their values are applied
        // when CreateTrophies runs.
        if (ZNetScene.instance != null)
        {
            foreach (Configs.Trophy trophy in Configs.Trophies)
            {
                // For example, a setting of 25 becomes a chance of 0.25.
                trophy.CharacterDrop.m_chance = trophy.ConfigEntry.Value / 100f;
            }
        }
    }

    [HarmonyPatch(typeof(CharacterDrop), nameof(CharacterDrop.GenerateDropList))]
    public static class CharacterDrop_GenerateDropList_Patch
    {
	    public static void Postfix(List<KeyValuePair<GameObject, int>> __result)
        {
            foreach (Configs.Trophy trophy in Configs.Trophies)
            {
                // Zero removes every entry of that trophy prefab from the generated list,
                // whichever creature produced it.
                if (trophy.ConfigEntry.Value == 0)
                {
                    __result.RemoveAll(drop => drop.Key == trophy.CharacterDrop.m_prefab);
                }
            }
        }
    }
    
    private static ConfigEntry<int> BindTrophyConfig(string trophyName, int defaultValue)
    {
	    ConfigDefinition configDefinition = new("Trophies (drop in percentage)", trophyName);
        // The saved text is looked up before binding, while it still sits among the unbound
        // entries.
        string savedConfigValue = GetSavedConfigValue(configDefinition);
        
        // Values are limited to 0 through 100 and marked as admin-only.
        ConfigEntry<int> configEntry = Configs.Config.Bind(configDefinition, defaultValue, new ConfigDescription("Chance, in percentage, to drop the given trophy.", new AcceptableValueRange<int>(0, 100), Configs.AdminOnlyAttributes));

        if (savedConfigValue != null)
        {
            try
            {
                // The text is converted with TOML rules. If it can't be parsed, the entry keeps
                // its default and a warning is logged.
                configEntry.Value = (int)TomlTypeConverter.ConvertToValue(savedConfigValue, typeof(int));
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogWarning("Could not read the saved value of " + trophyName + ": " + ex.Message);
            }
        }
        return configEntry;
    }
    
    private static string GetSavedConfigValue(ConfigDefinition definition)
    {
        // Returns null when the store is missing, is not this dictionary type, or has no entry for
        // the definition.
        if (orphanedEntriesProperty?.GetValue(Configs.Config, null) is Dictionary<ConfigDefinition, string> orphanedEntries && orphanedEntries.TryGetValue(definition, out string savedValue))
        {
            return savedValue;
        }

        return null;
    }
}
