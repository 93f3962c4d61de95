/*
 * Small working replacement for the engine's tween library (LeanTween, LTDescr, LeanTweenType).
 * A tween moves its value from the start to the end value over its time, in game time, driven once
 * a frame by the Update of a behaviour on the "LeanTween" GameObject; when it ends it sets the end
 * value and calls what setOnComplete chained on it. cancel drops a target's tweens without calling
 * them. A tween whose target is destroyed is dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
    linear,
    easeOutQuad,
    easeInSine,
}

public class LTDescr
{
    internal GameObject target;
    internal float from, to, time, elapsed;
    internal Action<float> apply;
    internal LeanTweenType ease = LeanTweenType.linear;
    internal Action onComplete;

    public LTDescr setEase(LeanTweenType type)
    {
        ease = type;
        return this;
    }

    public LTDescr setOnComplete(Action action)
    {
        onComplete = action;
        return this;
    }

    internal float Eased(float t)
    {
        switch (ease) {
            case LeanTweenType.easeOutQuad: return t * (2f - t);
            case LeanTweenType.easeInSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
            default: return t;
        }
    }

    /// <summary>Advances by dt seconds; true when finished.</summary>
    internal bool Step(float dt)
    {
        elapsed += dt;
        float t = time <= 0f ? 1f : Math.Min(1f, elapsed / time);
        apply(from + (to - from) * Eased(t));
        return t >= 1f;
    }
}

public class LeanTween
{
    static readonly List<LTDescr> _tweens = new List<LTDescr>();
    static GameObject _driver;

    public static LTDescr moveX(GameObject go, float to, float time)
    {
        var tr = go.transform;
        return Add(go, tr.position.x, to, time, x => {
            var p = tr.position;
            tr.position = new Vector3(x, p.y, p.z);
        });
    }

    public static LTDescr moveLocal(GameObject go, Vector3 to, float time)
    {
        var tr = go.transform;
        Vector3 start = tr.localPosition;
        return Add(go, 0f, 1f, time, t => {
            tr.localPosition = new Vector3(start.x + (to.x - start.x) * t, start.y + (to.y - start.y) * t, start.z + (to.z - start.z) * t);
        });
    }

    public static LTDescr value(GameObject go, Action<float> callOnUpdate, float from, float to, float time)
    {
        return Add(go, from, to, time, callOnUpdate);
    }

    public static void cancel(GameObject go)
    {
        _tweens.RemoveAll(t => t.target == go);
    }

    static LTDescr Add(GameObject go, float from, float to, float time, Action<float> apply)
    {
        if (_driver == null) {
            _driver = new GameObject("LeanTween");
            _driver.AddComponent<LeanTweenDriver>();
        }
        var d = new LTDescr { target = go, from = from, to = to, time = time, apply = apply };
        _tweens.Add(d);
        return d;
    }

    internal static void Update(float dt)
    {
        foreach (var d in _tweens.ToArray()) {
            if (!_tweens.Contains(d)) continue;
            if (d.target == null) { _tweens.Remove(d); continue; }
            if (d.Step(dt)) {
                _tweens.Remove(d);
                if (d.onComplete != null) d.onComplete();
            }
        }
    }
}

/// <summary>Runs the tweens on each frame of the host.</summary>
public class LeanTweenDriver : MonoBehaviour
{
    void Update()
    {
        LeanTween.Update(Time.deltaTime);
    }
}
