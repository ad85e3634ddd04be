/*
 * Holds the config file and the shared list of trophy records, and reapplies all trophy chances
 * whenever a setting changes. SetupConfigs must run before any trophy is bound, because binding
 * uses Config and adds to Trophies.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using Jotunn.Configs;
using UnityEngine;
using static TrophyDropChance.TrophyDropChance;

namespace TrophyDropChance;
public static class Configs
{
	public static ConfigFile Config;

	public static List<Trophy> Trophies;

	public static ConfigurationManagerAttributes AdminOnlyAttributes = new()
	{
		IsAdminOnly = true
	};

	public class Trophy
	{
		public ConfigEntry<int> ConfigEntry;
		public CharacterDrop.Drop CharacterDrop;
		public GameObject Prefab;
	}

	public static void SetupConfigs(ConfigFile config)
	{
		Config = config;
		Trophies = [];
		// Any changed setting in the file, not only trophy entries, reapplies every trophy chance.
		config.SettingChanged += Config_SettingChanged;
	}

	private static void Config_SettingChanged(object sender, SettingChangedEventArgs e)
	{
		UpdateTrophies();
	}
}
