// Stand-in for the game's own types that the plug-in patches and reads, not the game itself.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = [];

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = [];

    // Kept out of callers so that a Harmony patch always applies.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<KeyValuePair<GameObject, int>> GenerateDropList()
    {
        List<KeyValuePair<GameObject, int>> dropList = [];
        foreach (Drop drop in m_drops)
        {
            if (Random.Shared.NextDouble() < drop.m_chance) dropList.Add(new(drop.m_prefab, 1));
        }
        return dropList;
    }

    public class Drop
    {
        public GameObject m_prefab;
        public float m_chance = 1f;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();

        public class SharedData
        {
            public ItemType m_itemType;
        }

        public enum ItemType { Material, Trophy }
    }
}
