using Game.Entities.Config;
using MideTra.Math;
using MideTra.Utils;
using UnityEngine;

namespace Game.Session.Assets {
    /// <summary>
    /// Playback state of one sprite quad: the atlas entry it shows, the current frame of its
    /// horizontal strip of frames, and the renderer and mesh it draws into. Pooled by the
    /// MaterialManager; frame sizes are in atlas pixels, scaled sizes in world units.
    /// </summary>
    public class AnimationState : IObjectPoolElement {
        public Renderer renderer;
        public MeshFilter mf;

        public Atlas atlas;
        public AnimationEntry anim;
        public SpriteDefinition spritedef;
        public int frame;
        public float elapsed;

        public bool isValid { get { return anim != null && spritedef != null && spritedef.frame != null; } }

        public float rawframew { get { return spritedef.frame.w / System.Math.Max(1, anim.framecount); } }
        public float rawframeh { get { return spritedef.frame.h; } }
        public float scaledframew { get { return rawframew / scale; } }
        public float scaledframeh { get { return rawframeh / scale; } }
        private float scale { get { return (atlas == null || atlas.scale <= 0) ? 1f : atlas.scale; } }

        public void SetCaches(Renderer renderer, MeshFilter mf) {
            this.renderer = renderer;
            this.mf = mf;
        }

        /// <summary>
        /// Shows a new entry from its first frame; a null sprite leaves the state invalid.
        /// </summary>
        public void SetState(Atlas atlas, AnimationEntry anim, SpriteDefinition spritedef) {
            this.atlas = atlas;
            this.anim = anim;
            this.spritedef = spritedef;
            frame = 0;
            elapsed = 0f;
        }

        /// <summary>
        /// Moves the playback on by dt sim seconds at the entry's fps, looping over its frames;
        /// true when the shown frame changed.
        /// </summary>
        public bool AdvanceFrame(float dt) {
            if (!isValid || anim.fps <= 0 || anim.framecount <= 1) {
                return false;
            }
            elapsed = (elapsed + dt) % (anim.framecount / anim.fps);
            int next = (int)(elapsed * anim.fps) % anim.framecount;
            bool changed = next != frame;
            frame = next;
            return changed;
        }

        public void CopyFrameState(AnimationState other) {
            frame = other.frame;
            elapsed = other.elapsed;
        }

        public void RandomizeFrame(Xorshift rng) {
            if (anim.framecount > 1) {
                frame = (int)(rng.Generate() % (uint)anim.framecount);
                elapsed = anim.fps > 0 ? frame / anim.fps : 0f;
            }
        }

        public void Reset() {
            renderer = null;
            mf = null;
            atlas = null;
            anim = null;
            spritedef = null;
            frame = 0;
            elapsed = 0f;
        }
    }
}
