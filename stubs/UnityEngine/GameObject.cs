// Stand-in for Unity's GameObject, Component, Behaviour and MonoBehaviour (messages by reflection, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> s_live = new();
    internal List<Component> components = new();
    internal Transform tr;
    bool _active = true;
    internal bool dying;

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        s_live.Add(this);
        tr = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
        tr.go = this;
        this.components.Add(tr);
        foreach (var t in components) AddComponent(t);
    }

    public Transform transform => tr;
    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && !dying && (tr._parent == null || tr._parent.go.activeInHierarchy);

    public void SetActive(bool value)
    {
        if (_active == value || dying) return;
        _active = value;
        tr.RefreshTree();
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        if (typeof(Transform).IsAssignableFrom(type))
        {
            if (type.IsInstanceOfType(tr)) return tr;
            var old = tr;
            tr = (Transform)Activator.CreateInstance(type, true);
            tr.go = this;
            tr.CopyFrom(old);
            components[components.IndexOf(old)] = tr;
            old.destroyed = true;
            return tr;
        }
        var c = (Component)Activator.CreateInstance(type, true);
        c.go = this;
        // Every UIBehaviour, EventSystem included, swaps the Transform for a RectTransform here.
        // In Unity only components that require one do so, such as Graphic, and an EventSystem
        // keeps a plain Transform.
        if (c is UIBehaviour && !(tr is RectTransform)) AddComponent(typeof(RectTransform));
        components.Add(c);
        if (c is Behaviour b) b.Refresh();
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var found = new List<T>();
        Collect(found, includeInactive);
        return found.ToArray();
    }

    void Collect<T>(List<T> found, bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) return;
        found.AddRange(components.OfType<T>());
        foreach (var child in tr._children) child.go.Collect(found, includeInactive);
    }

    internal void RemoveComponent(Component c)
    {
        if (c is Transform) return; // Unity refuses to destroy a Transform
        if (c is Behaviour b) b.Teardown();
        components.Remove(c);
        c.destroyed = true;
    }

    internal void DestroySelf()
    {
        if (dying) return;
        var tree = new List<GameObject>();
        tr.Walk(t => tree.Add(t.go));
        foreach (var g in tree) g.dying = true; // inactive from now on: OnDisable fires below
        foreach (var g in tree)
            foreach (var b in g.components.OfType<Behaviour>().ToArray()) b.Teardown();
        foreach (var g in tree)
        {
            foreach (var c in g.components) c.destroyed = true;
            g.destroyed = true;
            s_live.Remove(g);
        }
        tr.Detach();
    }
}

public class Component : Object
{
    internal GameObject go;

    public GameObject gameObject => go;
    public Transform transform => go.tr;
    public override string name { get => go.name; set => go.name = value; }

    public T GetComponent<T>() => go.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

    internal virtual void ResetLifecycle() { }
}

public class Behaviour : Component
{
    bool _enabled = true;
    internal bool awoken, notifiedOn, started;

    public bool enabled
    {
        get => _enabled;
        set { if (_enabled == value) return; _enabled = value; Refresh(); }
    }

    internal bool Running => _enabled && !destroyed && go.activeInHierarchy;

    internal override void ResetLifecycle() { awoken = notifiedOn = started = false; }

    // Brings the messages up to date with the current state (Awake on first activation, OnEnable/OnDisable on change).
    internal void Refresh()
    {
        if (destroyed) return;
        bool active = go.activeInHierarchy;
        if (!active && this is MonoBehaviour m) m.StopAllCoroutines(); // deactivation stops coroutines, disabling does not
        if (!awoken && active)
        {
            awoken = true;
            Send("Awake");
            if (destroyed) return;
        }
        bool on = awoken && Running;
        if (on == notifiedOn) return;
        notifiedOn = on;
        Send(on ? "OnEnable" : "OnDisable");
    }

    internal void Teardown()
    {
        if (notifiedOn) { notifiedOn = false; Send("OnDisable"); }
        if (this is MonoBehaviour m) m.StopAllCoroutines();
        if (awoken) { awoken = false; Send("OnDestroy"); }
        destroyed = true;
    }

    static readonly Dictionary<(Type, string), MethodInfo> s_messages = new();

    internal void Send(string message)
    {
        var key = (GetType(), message);
        if (!s_messages.TryGetValue(key, out var m))
        {
            for (var t = GetType(); m == null && t != null; t = t.BaseType)
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            s_messages[key] = m;
        }
        if (m == null) return;
        // An exception inside a message is printed to standard error and the caller goes on. Unity
        // also keeps running, but it reports the exception to its own console log.
        try { m.Invoke(this, null); }
        catch (TargetInvocationException e) { Console.Error.WriteLine($"Exception in {GetType().Name}.{message}: {e.InnerException}"); }
    }
}

public class MonoBehaviour : Behaviour
{
    internal List<Coroutine> coroutines = new();

    internal override void ResetLifecycle() { base.ResetLifecycle(); coroutines = new List<Coroutine>(); }

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (!go.activeInHierarchy)
        {
            Console.Error.WriteLine($"Coroutine couldn't be started because the game object '{name}' is inactive!");
            return null;
        }
        var c = new Coroutine(this, routine);
        coroutines.Add(c);
        Coroutine.s_all.Add(c);
        c.Step();
        return c;
    }

    internal void StopAllCoroutines()
    {
        foreach (var c in coroutines) c.done = true;
        coroutines.Clear();
    }
}

public sealed class Coroutine
{
    internal static readonly List<Coroutine> s_all = new();
    readonly MonoBehaviour _owner;
    readonly Stack<IEnumerator> _stack = new();
    int _frame;
    Coroutine _waitFor;
    internal bool done;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) { _owner = owner; _stack.Push(routine); }

    // Runs the routine until its next yield; nested enumerators run as sub-coroutines.
    internal void Step()
    {
        if (done || _waitFor != null && !_waitFor.done) return;
        _frame = Time.frameCount;
        _waitFor = null;
        try
        {
            while (_stack.Count > 0 && !done)
            {
                var e = _stack.Peek();
                if (!e.MoveNext()) { _stack.Pop(); continue; }
                // Only an enumerator or a Coroutine is waited on here. Any other yielded value
                // resumes on the next frame, whereas Unity honours yield instructions such as
                // WaitForSeconds by their own timing.
                switch (e.Current)
                {
                    case IEnumerator sub: _stack.Push(sub); continue;
                    case Coroutine c: _waitFor = c; break;
                }
                return;
            }
        }
        catch (Exception ex) { Console.Error.WriteLine($"Exception in coroutine of {_owner.GetType().Name}: {ex}"); }
        done = true;
        _owner.coroutines.Remove(this);
    }

    internal static void StepAll()
    {
        foreach (var c in s_all.ToArray())
            if (!c.done && c._frame != Time.frameCount) c.Step();
        s_all.RemoveAll(c => c.done);
    }
}

// Stand-in-only host API: drives frames the way Unity's player loop does.
public static class EngineLoop
{
    public static void Tick(float deltaTime)
    {
        Time.Advance(deltaTime);
        var running = GameObject.s_live.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray())
            .Where(b => b.awoken && b.Running).ToArray();
        foreach (var b in running)
            if (!b.started && b.Running) { b.started = true; b.Send("Start"); }
        // Only Start and Update are sent each tick, while Unity's player loop also sends
        // FixedUpdate and LateUpdate.
        foreach (var b in running)
            if (b.Running) b.Send("Update");
        Coroutine.StepAll();
    }
}
