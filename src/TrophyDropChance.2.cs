/*
 * Plugin entry point that sets up configuration and applies Harmony patches. When the game scene
 * wakes, it scans each prefab's creature drops, binds one percentage setting per trophy drop, and
 * writes those settings back into the live drop entries. When the scene is destroyed, the list is
 * cleared so the next scene builds it again.
 */
using BepInEx;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using HarmonyLib;
using System.Reflection;
using BepInEx.Configuration;

namespace TrophyDropChance;

[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
[BepInDependency(Jotunn.Main.ModGuid)]
[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
internal class TrophyDropChance : BaseUnityPlugin
{
    public const string PluginGUID = "TrophyDropChance";
    public const string PluginName = "TrophyDropChance";
    public const string PluginVersion = "1.0.1";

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

    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
    public static class ZNetScene_Awake_Patch
    {
        public static void Postfix(ZNetScene __instance)
        {
            CreateTrophies(__instance);
        }
    }

    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.OnDestroy))]
    public static class ZNetScene_OnDestroy_Patch
    {
        public static void Postfix(ZNetScene __instance)
        {
            Configs.Trophies.Clear();
        }
    }

    private static void CreateTrophies(ZNetScene scene)
    {
        foreach (var prefab in scene.m_prefabs)
        {
            // Only prefabs with a CharacterDrop are considered, and among their drops only items
            // that carry an ItemDrop.
            if (!prefab.TryGetComponent(out CharacterDrop characterDrop)) continue;

            foreach (var drop in characterDrop.m_drops)
            {
                if (!drop.m_prefab.TryGetComponent(out ItemDrop itemDrop)) continue;

                if (itemDrop.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy)
                {
                    // The key is the trophy object's name, so creatures dropping the same trophy
                    // share one setting, because Bind returns the existing entry for a repeated
                    // key. The default is the game's chance as a percentage: 0.1 becomes 10.
                    Configs.Trophy trophy = new Configs.Trophy
                    {
                        ConfigEntry = Configs.Config.Bind("Trophies (drop in percentage)",
                            itemDrop.gameObject.name,
                            Mathf.RoundToInt(drop.m_chance * 100),
                            new ConfigDescription("Chance, in percentage, to drop the given trophy.",
                                new AcceptableValueRange<int>(0, 100),
                                Configs.ConfigAttributes()
                            )),
                        CharacterDrop = drop,
                        Prefab = prefab
                    };

                    Configs.Trophies.Add(trophy);
                }
            }
        }

        // This applies values already saved in the file right after binding, so they replace the
        // game's defaults.
        UpdateTrophies();
    }

    public static void UpdateTrophies()
    {
        // Setting changes can arrive when no scene exists, and then nothing is written.
        if (ZNetScene.instance != null)
        {
            foreach (var trophy in Configs.Trophies)
            {
                // Dividing by the float 100f turns the stored 25 into 0.25 rather than using
                // integer division.
                trophy.CharacterDrop.m_chance = trophy.ConfigEntry.Value / 100f;
            }
        }
    }
}
