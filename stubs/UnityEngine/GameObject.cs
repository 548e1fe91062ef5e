// Stand-in for the Unity engine: game objects, components and behaviours with their lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class GameObject : Object
{
    private readonly List<Component> _components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform();
        Attach(transform);
    }

    public Transform transform { get; }

    public bool activeSelf { get; private set; } = true;

    public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only pending Awake calls run here; Unity's SetActive also sends OnEnable or OnDisable.
    /// </summary>
    public void SetActive(bool value)
    {
        activeSelf = value;
        Awaken();
    }

    public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

    public Component GetComponent(Type type) => _components.Find(type.IsInstanceOfType);

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        var component = (Component)Activator.CreateInstance(componentType, true);
        Attach(component);
        // Awake alone runs; Unity's AddComponent on an active object also calls OnEnable right
        // after Awake.
        if (activeInHierarchy)
            (component as MonoBehaviour)?.RunAwake();
        return component;
    }

    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var found = new List<T>();
        Collect(found, includeInactive);
        return found.ToArray();
    }

    internal void Detach(Component component) => _components.Remove(component);

    /// <summary>
    /// Runs Awake once on each behaviour in this subtree that is active in hierarchy.
    /// </summary>
    internal void Awaken()
    {
        foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>())
            behaviour.RunAwake();
    }

    /// <summary>
    /// Copies this subtree's objects with fresh components into map: no Awake and no field copies yet.
    /// </summary>
    internal GameObject CloneTree(Dictionary<Object, Object> map)
    {
        var copy = new GameObject(name) { activeSelf = activeSelf };
        map[this] = copy;
        map[transform] = copy.transform;
        foreach (Component component in _components)
        {
            if (component is Transform)
                continue;
            var clone = (Component)Activator.CreateInstance(component.GetType(), true);
            copy.Attach(clone);
            map[component] = clone;
        }

        for (int index = 0; index < transform.childCount; index++)
            transform.GetChild(index).gameObject.CloneTree(map).transform.AttachTo(copy.transform);
        return copy;
    }

    /// <summary>
    /// Every OnDestroy of the subtree runs before any of its objects becomes null.
    /// </summary>
    internal override void DestroyNow()
    {
        foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(true))
            behaviour.RunOnDestroy();
        while (transform.childCount > 0)
            transform.GetChild(0).gameObject.DestroyNow();
        transform.AttachTo(null);
        foreach (Component component in _components.ToArray())
            component.DestroyNow();
        IsDestroyed = true;
    }

    private void Attach(Component component)
    {
        component.gameObject = this;
        _components.Add(component);
        if (component is MonoBehaviour behaviour)
            Engine.Register(behaviour);
    }

    private void Collect<T>(List<T> found, bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy)
            return;
        found.AddRange(_components.OfType<T>());
        for (int index = 0; index < transform.childCount; index++)
            transform.GetChild(index).gameObject.Collect(found, includeInactive);
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }

    public Transform transform => gameObject.transform;

    public override string name
    {
        get => gameObject.name;
        set => gameObject.name = value;
    }

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

    /// <summary>
    /// Instantiate: copies the state of source, whose copy this is.
    /// </summary>
    internal virtual void CopyFrom(Component source, Dictionary<Object, Object> map)
    {
    }

    internal override void DestroyNow()
    {
        gameObject.Detach(this);
        IsDestroyed = true;
    }
}

public class Behaviour : Component
{
    /// <summary>
    /// A plain property: setting it calls neither OnEnable nor OnDisable, as Unity's does.
    /// </summary>
    public bool enabled { get; set; } = true;

    internal override void CopyFrom(Component source, Dictionary<Object, Object> map) => enabled = ((Behaviour)source).enabled;
}

public class MonoBehaviour : Behaviour
{
    private readonly List<Coroutine> _coroutines = new();
    private bool _awake;
    private bool _started;

    private bool IsRunning => !IsDestroyed && _awake && enabled && gameObject.activeInHierarchy;

    /// <summary>
    /// Starts even on an inactive object, which Unity refuses with a logged error.
    /// </summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var coroutine = new Coroutine { Routine = routine };
        _coroutines.Add(coroutine);
        Step(coroutine);
        return coroutine;
    }

    internal void RunAwake()
    {
        if (_awake || IsDestroyed)
            return;
        _awake = true;
        Engine.Invoke(this, "Awake");
    }

    internal void RunStart()
    {
        if (!IsRunning || _started)
            return;
        _started = true;
        if (Engine.Invoke(this, "Start") is IEnumerator routine)
            StartCoroutine(routine);
    }

    internal void Run(string method)
    {
        if (IsRunning && _started)
            Engine.Invoke(this, method);
    }

    /// <summary>
    /// Resumes each coroutine not yet stepped this frame; an inactive object's coroutines stop.
    /// </summary>
    internal void StepCoroutines()
    {
        if (IsDestroyed || !gameObject.activeInHierarchy)
            _coroutines.Clear();
        foreach (Coroutine coroutine in _coroutines.ToArray())
            if (coroutine.Frame < Time.frameCount)
                Step(coroutine);
    }

    internal void RunOnDestroy()
    {
        if (!_awake)
            return;
        _awake = false;
        Engine.Invoke(this, "OnDestroy");
    }

    /// <summary>
    /// Copies public and [SerializeField] fields like Unity's serialization (not readonly or [NonSerialized]).
    /// </summary>
    internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
    {
        base.CopyFrom(source, map);
        for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Fields of any type are copied, dictionaries included; Unity's serialization
                // skips unsupported types such as Dictionary.
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute)))
                    field.SetValue(this, Remap(field.GetValue(source), map));
            }
        }
    }

    internal override void DestroyNow()
    {
        RunOnDestroy();
        _coroutines.Clear();
        Engine.Unregister(this);
        base.DestroyNow();
    }

    private void Step(Coroutine coroutine)
    {
        coroutine.Frame = Time.frameCount;
        try
        {
            if (coroutine.Routine.MoveNext())
                return;
        }
        catch (Exception exception)
        {
            Engine.LogException(exception);
        }

        _coroutines.Remove(coroutine);
    }
}

/// <summary>
/// A running coroutine; whatever it yields makes it wait one frame.
/// </summary>
public sealed class Coroutine
{
    internal Coroutine()
    {
    }

    internal IEnumerator Routine { get; init; }

    internal int Frame { get; set; }
}
