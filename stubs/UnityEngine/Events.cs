// Stand-in for Unity's UnityEngine.Events: runtime listeners only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();
public delegate void UnityAction<T0>(T0 arg0);

public abstract class UnityEventBase
{
    /// <summary>
    /// Unity also invokes serialized persistent calls, but this list holds AddListener calls only.
    /// </summary>
    internal readonly List<Delegate> calls = new();
}

public class UnityEvent : UnityEventBase
{
    public void AddListener(UnityAction call) => calls.Add(call);
    public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
}

public class UnityEvent<T0> : UnityEventBase
{
    public void AddListener(UnityAction<T0> call) => calls.Add(call);
    public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToArray()) c(arg0); }
}
