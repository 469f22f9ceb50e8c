// Stand-in for Unity's UnityEngine.Object: identity, "fake null" after Destroy, Destroy and Instantiate (deep clone).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine;

public enum FindObjectsSortMode { None }

public class Object
{
    string _name;
    internal bool destroyed;

    public virtual string name { get => _name; set => _name = value; }
    public override string ToString() => name + " (" + GetType().Name + ")";

    internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
    public static implicit operator bool(Object o) => Alive(o);
    public static bool operator ==(Object a, Object b)
    {
        bool la = Alive(a), lb = Alive(b);
        return la && lb ? ReferenceEquals(a, b) : la == lb;
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object o) => o is Object x ? this == x : o == null && !Alive(this);
    public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

    /// <summary>
    /// Destruction happens at once here, with OnDisable and OnDestroy sent and the object comparing
    /// equal to null straight away. Unity's Destroy defers all of this to the end of the current
    /// frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (!Alive(obj)) return;
        if (obj is GameObject go) go.DestroySelf();
        else if (obj is Component c) c.gameObject.RemoveComponent(c);
        else obj.destroyed = true;
    }

    public static void DestroyImmediate(Object obj) => Destroy(obj);

    public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
    {
        var found = new List<T>();
        foreach (var go in GameObject.s_live.ToArray())
        {
            if (!go.activeInHierarchy) continue;
            if (go is T g) found.Add(g);
            found.AddRange(go.components.OfType<T>());
        }
        return found.ToArray();
    }

    // Deep-clones the original's GameObject hierarchy; references inside the hierarchy point at the clones.
    public static T Instantiate<T>(T original, Transform parent = null, bool worldPositionStays = false) where T : Object
    {
        if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject src = original as GameObject ?? ((Component)(Object)original).gameObject;
        var map = new Dictionary<Object, Object>();
        var root = CloneTree(src, map);
        foreach (var pair in map.ToArray()) if (pair.Value is Component comp) Remap(comp, map);
        // Unity appends "(Clone)" with no space, as in Cube(Clone), whereas this adds a space.
        root.name = src.name + " (Clone)";
        root.transform.AttachTo(parent, worldPositionStays ? src.transform.position : (Vector3?)null);
        return (T)map[original];
    }

    static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
    {
        var go = (GameObject)src.MemberwiseClone();
        go.components = new List<Component>();
        map[src] = go;
        GameObject.s_live.Add(go);
        foreach (var c in src.components)
        {
            // Every field is copied, including private and non-serialized ones. Unity's
            // Instantiate copies only serialized fields and leaves the others at their initial
            // values.
            var copy = (Component)c.MemberwiseClone();
            copy.go = go;
            copy.ResetLifecycle();
            map[c] = copy;
            go.components.Add(copy);
            if (copy is Transform t) { go.tr = t; t._parent = null; t._children = new List<Transform>(); }
        }
        foreach (var child in src.transform._children)
        {
            var cc = CloneTree(child.gameObject, map);
            cc.tr._parent = go.tr;
            go.tr._children.Add(cc.tr);
        }
        return go;
    }

    static readonly Dictionary<Type, FieldInfo[]> s_fields = new();

    static FieldInfo[] FieldsOf(Type t)
    {
        if (s_fields.TryGetValue(t, out var f)) return f;
        var list = new List<FieldInfo>();
        for (var b = t; b != null && b != typeof(Object); b = b.BaseType)
            list.AddRange(b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(x => !x.FieldType.IsPrimitive && !x.FieldType.IsEnum && x.FieldType != typeof(string)));
        return s_fields[t] = list.ToArray();
    }

    static void Remap(object target, Dictionary<Object, Object> map)
    {
        foreach (var f in FieldsOf(target.GetType()))
        {
            var v = f.GetValue(target);
            var nv = RemapValue(v, map);
            if (!ReferenceEquals(nv, v) || f.FieldType.IsValueType) f.SetValue(target, nv);
        }
    }

    static object RemapValue(object v, Dictionary<Object, Object> map)
    {
        switch (v)
        {
            case null: return null;
            case Object o: return map.TryGetValue(o, out var m) ? m : o;
            case UnityEventBase e: return Activator.CreateInstance(e.GetType(), true);
            case Array a when typeof(Object).IsAssignableFrom(a.GetType().GetElementType()):
                var arr = (Array)a.Clone();
                for (int i = 0; i < arr.Length; i++) arr.SetValue(RemapValue(arr.GetValue(i), map), i);
                return arr;
            case IList l when v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]):
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l) nl.Add(RemapValue(x, map));
                return nl;
        }
        if (v.GetType().IsValueType && FieldsOf(v.GetType()).Length > 0)
        {
            Remap(v, map); // v is a boxed copy of the struct
            return v;
        }
        return v;
    }
}
