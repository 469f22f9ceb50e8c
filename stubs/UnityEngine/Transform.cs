// Stand-in for Unity's Transform / RectTransform tree (no rotation or scale math) and RectTransformUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Transform _parent;
    internal List<Transform> _children = new();
    Vector3 _localPosition;

    internal Transform() { }

    public Vector3 localScale { get; set; } = Vector3.one;
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }

    public Vector3 position
    {
        get => _parent == null ? localPosition : _parent.position + localPosition;
        set => localPosition = _parent == null ? value : value - _parent.position;
    }

    public Transform parent { get => _parent; set => SetParent(value, true); }

    public void SetParent(Transform parent, bool worldPositionStays = true) =>
        AttachTo(parent, worldPositionStays ? position : (Vector3?)null);

    // Moves under a new parent, optionally keeping a world position, and updates activation messages.
    internal void AttachTo(Transform parent, Vector3? worldPosition)
    {
        if (parent == this || parent != null && parent.IsChildOf(this)) throw new InvalidOperationException("Cannot parent a transform to itself or its child.");
        if (parent != _parent)
        {
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
        }
        if (worldPosition.HasValue) position = worldPosition.Value;
        RefreshTree();
    }

    bool IsChildOf(Transform t)
    {
        for (var p = this; p != null; p = p._parent) if (p == t) return true;
        return false;
    }

    internal void Detach()
    {
        _parent?._children.Remove(this);
        _parent = null;
    }

    internal void Walk(Action<Transform> visit)
    {
        visit(this);
        foreach (var c in _children.ToArray()) c.Walk(visit);
    }

    internal void RefreshTree() => Walk(t =>
    {
        foreach (var b in t.go.components.OfType<Behaviour>().ToArray()) b.Refresh();
    });

    internal virtual void CopyFrom(Transform old)
    {
        _parent = old._parent;
        _children = old._children;
        foreach (var c in _children) c._parent = this;
        if (_parent != null) _parent._children[_parent._children.IndexOf(old)] = this;
        localScale = old.localScale;
        localRotation = old.localRotation;
        _localPosition = old.localPosition;
    }

    public Transform Find(string n)
    {
        var t = this;
        foreach (var part in n.Split('/'))
        {
            t = t._children.FirstOrDefault(c => c.name == part);
            if (t == null) return null;
        }
        return t;
    }

    /// <summary>
    /// A root transform is left where it is here, but Unity moves a root object to the top of its
    /// scene's root list.
    /// </summary>
    public void SetAsFirstSibling()
    {
        if (_parent == null) return;
        _parent._children.Remove(this);
        _parent._children.Insert(0, this);
    }

    public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();
}

public sealed class RectTransform : Transform
{
    public enum Axis { Horizontal, Vertical }

    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchoredPosition { get; set; }
    public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    float _z;

    internal RectTransform() { }

    public Vector2 offsetMin
    {
        get => anchoredPosition - Scale(sizeDelta, pivot);
        set { var max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Scale(sizeDelta, pivot); }
    }

    public Vector2 offsetMax
    {
        get => anchoredPosition + Scale(sizeDelta, Vector2.one - pivot);
        set { var min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Scale(sizeDelta, pivot); }
    }

    Rect ParentRect => _parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

    public Rect rect
    {
        get
        {
            var size = Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
            return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
        }
    }

    // The pivot's place in the parent's space: parent rect corner + anchor reference + anchoredPosition.
    public override Vector3 localPosition
    {
        get { var p = ParentRect; var r = p.min + Scale(p.size, Lerp(anchorMin, anchorMax, pivot)) + anchoredPosition; return new Vector3(r.x, r.y, _z); }
        set { var p = ParentRect; anchoredPosition = (Vector2)value - p.min - Scale(p.size, Lerp(anchorMin, anchorMax, pivot)); _z = value.z; }
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
        var parentSize = Scale(ParentRect.size, anchorMax - anchorMin);
        var d = sizeDelta;
        if (axis == Axis.Horizontal) d.x = size - parentSize.x; else d.y = size - parentSize.y;
        sizeDelta = d;
    }

    internal override void CopyFrom(Transform old)
    {
        var world = old.position;
        base.CopyFrom(old);
        position = world;
    }

    static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
    static Vector2 Lerp(Vector2 a, Vector2 b, Vector2 t) => new Vector2(a.x + (b.x - a.x) * t.x, a.y + (b.y - a.y) * t.y);
}

public static class RectTransformUtility
{
    // Screen points are world positions in this stand-in (no camera projection, no rotation or scale).
    public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
    {
        localPoint = screenPoint - (Vector2)rect.position;
        // This always reports success, while Unity returns false when the screen ray misses the
        // rectangle's plane.
        return true;
    }
}
