/*
 * Pooled on-screen flyout that moves its object from a world start position by delta over duration
 * seconds. Start sets the path and resets progress; each Update advances progress by elapsed time
 * and places the object at the interpolated point projected to the screen. Subclasses supply
 * object creation, release and reset, and go must exist before Update runs.
 */
using Game.Session.Board;
using Game.Util;
using MideTra.Utils;
using UnityEngine;

namespace Game.UI.Flyouts {
public class BaseFlyout : IObjectPoolElement {
    internal UIPrefab type;
    internal GameObject go;

    internal Vector2 start;
    internal Vector2 delta;
    internal float duration;
    internal float p; // Progress in [0, 1]. 0 is start, 1 is at end and/or expired.
    
    public virtual void Reset() {
    }

    public virtual void InitializeGameObject() {
    }

    public virtual void ReleaseGameObject() {
    }

    public float GetProgress() {
        return p;
    }

    public bool IsExpired => p >= 1f;

    public void Start(WorldPos pos, float seconds, float dy) {
        this.Start(pos, seconds, new Vector2(0f, dy));
    }
    public void Start(WorldPos pos, float seconds, Vector2 delta) {
        this.start = new Vector2(pos.x, pos.y);
        this.delta = delta;
        this.duration = seconds;
        this.p = 0f;
    }

    public virtual void Update(float dt) {
        if (this.duration > 0f) {
            // Progress grows by dt over duration and stops at 1: a 2 second flyout reaches 0.5
            // after 1 second. A duration of 0 or less expires at once.
            float pdelta = dt / this.duration;
            this.p = MathUtil.Clamp(this.p+pdelta, 0f, 1f);
        } else {
            this.p = 1f;
        }

        Vector3 val2pos = new Vector3(this.start.x+p*this.delta.x, this.start.y+p*this.delta.y);
        Vector3 flippedpos = Game.serv.camera.main.WorldToScreenPoint(val2pos);
        // Depth is zeroed so only the projected x and y place the object.
        flippedpos.z = 0f;
        this.go.transform.position = flippedpos;
    }
}
}
