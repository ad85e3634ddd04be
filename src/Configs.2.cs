/*
 * Holds the plugin's shared configuration state: the config file, the trophy entries collected
 * when a scene loads, and the lock flag. SetupConfigs must run before any trophy is bound, since
 * it creates the list and stores the file. After that, any change to any setting reapplies every
 * trophy's drop chance.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace TrophyDropChance;

public static class Configs
{
    public static ConfigFile Config;
    public static List<Trophy> Trophies;

    public static ConfigEntry<bool> LockConfigs;

    public class Trophy
    {
        public ConfigEntry<int> ConfigEntry;
        public CharacterDrop.Drop CharacterDrop;
        public GameObject Prefab;
    }

    public static void SetupConfigs(ConfigFile config)
    {
        Config = config;
        Trophies = new List<Trophy>();

        LockConfigs = config.Bind(section: "General", key: "Lock Configs", defaultValue: false,
            description: "Lock the configs, so that the settings are only changed by administrators and synchronized with players.");

        // This fires for every entry in the file, including Lock Configs itself, and each time
        // reapplies all trophies.
        config.SettingChanged += Config_SettingChanged;
    }

    public static ConfigurationManagerAttributes ConfigAttributes()
    {
        // This is read when each trophy entry is bound, so toggling the lock later does not change
        // attributes already given to bound entries.
        return LockConfigs.Value ? AdminOnlyAttributes : null;
    }

    public static ConfigurationManagerAttributes AdminOnlyAttributes = new()
    {
        IsAdminOnly = true
    };

    private static void Config_SettingChanged(object sender, SettingChangedEventArgs e)
    {
        TrophyDropChance.UpdateTrophies();
    }
}
