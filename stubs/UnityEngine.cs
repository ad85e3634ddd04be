// Stand-in for the Unity engine, not rebuilt: game objects with components, and the Awake and
// OnDestroy calls that the plug-in and the game's types rely on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name { get; set; }

    /// <summary>
    /// The object is destroyed at once in this stub, unlike Unity, which waits until the end of the
    /// current frame.
    /// </summary>
    public static void Destroy(Object obj) => obj.OnDestroyed();

    private protected virtual void OnDestroyed() { }
}

public class GameObject : Object
{
    private readonly List<Component> components = [];
    private bool active = true;

    public GameObject(string name)
    {
        this.name = name;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        Component component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        components.Add(component);
        if (active) component.Wake();
        return component;
    }

    public bool TryGetComponent<T>(out T component)
    {
        component = components.OfType<T>().FirstOrDefault();
        return component != null;
    }

    public void SetActive(bool value)
    {
        active = value;
        if (active) components.ToList().ForEach(component => component.Wake());
    }

    private protected override void OnDestroyed() => components.ToList().ForEach(Destroy);

    internal void Remove(Component component) => components.Remove(component);
}

public class Component : Object
{
    private bool awake;

    public GameObject gameObject { get; internal set; }

    internal void Wake()
    {
        if (awake) return;
        awake = true;
        Call("Awake");
    }

    private protected override void OnDestroyed()
    {
        gameObject.Remove(this);
        if (awake) Call("OnDestroy");
    }

    // Unity finds these messages by name, private ones included.
    private void Call(string message) =>
        GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
}

public class MonoBehaviour : Component;

public static class Mathf
{
    public static int RoundToInt(float f) => (int)Math.Round(f);
}
