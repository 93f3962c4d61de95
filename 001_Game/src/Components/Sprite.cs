/*
 * Draws an entity either as one animated sprite or as a set of child pieces built from layouts,
 * and writes per-vertex data into their meshes. The animated path takes two pooled AnimationState
 * objects on creation, picks a random animation entry by name, and advances its frame every Update
 * using simulated time. It then writes the sprite UVs into the first UV channel and the mask UVs
 * into the second channel of the same mesh. The layout path keeps a stack of active layout types,
 * and any change rebuilds border strips and quad children, each owning a pooled state that is
 * freed on removal. Color, highlight, alpha and grime values go into vertex colors and tangents.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Game.Entities.Config;
using Game.Session.Entities;
using Game.Session.Entities.Config;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Sim;
using Game.Session.Entities.Data;
using Game.Session.Entities.Components;
using Game.Services.Settings;
using Game.Util;
using AnimationState = Game.Session.Assets.AnimationState;
using Grid = Game.Session.Board.Grid;

namespace Game.Components
{
    /// <summary>
    /// Needs a MeshFilter and a Renderer on the same GameObject. The config flags hasanimations and
    /// haslayouts choose which path runs, and the color and layout methods check those flags before
    /// touching any mesh.
    /// </summary>
    public class SpriteComponent : BaseComponent
    {
        public static readonly string DEFAULT_ANIMATION = "default";
        public static readonly LayoutType DEFAULT_LAYOUT = LayoutType.Open;

        private static readonly string BORDERPREFAB = "Unit Border";
        /// <summary>
        /// These static scratch buffers are shared by every instance. Each use fills them just
        /// before assigning them to a mesh, so nothing depends on their contents between calls.
        /// </summary>
        private static readonly Vector2[] tmp_uvs = new Vector2[4];
        private static readonly Vector2[] tmp_nouvs = new Vector2[0];
        private static readonly Vector4 [] tmp_tangents = new Vector4[4];
        private static readonly Vector4[] tmp_grime_tangents = new Vector4[4];

        /// <summary>
        /// The layer override applies only while _hasLayerOverride is set. When it is set,
        /// MoveAnimation takes its depth from this layer instead of from the current animation
        /// entry.
        /// </summary>
        private AnimationLayer _layerOverride;
        private bool _hasLayerOverride = false;
        /// <summary>
        /// Counts down in simulated seconds until a new random sprite is picked. It is set to
        /// positive infinity for entries that play forever, so the countdown never reaches zero.
        /// </summary>
        private float _secondsToNextRandomSprite = 0f;
        private bool _hasanimations;
        /// <summary>
        /// Recomputed in SetLayoutPieces, this flag lets Update skip advancing layout pieces when
        /// none of them has a positive fps.
        /// </summary>
        private bool _hasanimatedlayouts;

        private string _animname;
        private AnimationState _currsprite;
        private AnimationState _currmask;
        /// <summary>
        /// Holds the active layout types. Its top entry, together with the active layout name,
        /// selects which pieces get built.
        /// </summary>
        private LayoutStack _layouts = new LayoutStack();
        /// <summary>
        /// These children are owned by this component. Each one holds a pooled AnimationState that
        /// RemoveLayoutPiece returns to the pool.
        /// </summary>
        private List<LayoutSubsprite> _layoutPieces = new List<LayoutSubsprite>(8);
        private List<LayoutSubsprite> _borderPieces = new List<LayoutSubsprite>(4);

        /// <summary>
        /// When non-null, this name takes priority over the id-based choice in GetActiveLayoutName.
        /// </summary>
        private string _layoutOverride;

        /// <summary>
        /// Stores the position before any offset is applied. FindAnimationOffset shifts the
        /// transform from here, so this point is the sprite's bottom edge rather than its center.
        /// </summary>
        private Vector2 _rawpos = new Vector3();
        /// <summary>
        /// Mirrors transform.localScale, which is the sprite's world size. The offset and hit-test
        /// code read it.
        /// </summary>
        private Vector3 _scale = new Vector3(1f, 1f, 1f);
        private float _shaderhighlight;
        /// <summary>
        /// Multiplies the grime alpha and is written into the tangent z channel, so it also fades
        /// grime pieces.
        /// </summary>
        private float _shadermaxalpha = 1f;
        private float _grimealpha;

        public VisibilityStack vis = new VisibilityStack();

        /// <summary>
        /// Calls MoveAnimation right away so the new depth takes effect without waiting for the
        /// next move.
        /// </summary>
        public void SetLayerOverride(AnimationLayer layer)
        {
            _layerOverride = layer;
            _hasLayerOverride = true;
            MoveAnimation(_rawpos);
        }

        public void ClearLayerOverride()
        {
            _hasLayerOverride = false;
            MoveAnimation(_rawpos);
        }

        public SpriteConfig config { get { return _baseConfig as SpriteConfig; } }

        /// <summary>
        /// Turns off shadows, light probes and reflection probes. It is also applied to every
        /// layout quad created in CreateLayoutPiece.
        /// </summary>
        public static void CleanUpRendererComponent(Renderer renderer)
        {
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.useLightProbes = false;
            renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
        }

        /// <summary>
        /// The sprite and mask states share this object's renderer and filter, so both write into
        /// one mesh. SetCaches must run before ActivateLayout, because new layout quads copy
        /// _currsprite.renderer.sharedMaterial.
        /// </summary>
        public override void OnAfterCreated(Session.Entities.Entity entity, BaseConfig baseConfig)
        {
            base.OnAfterCreated(entity, baseConfig);

            var filter = GetComponent<MeshFilter>();
            var renderer = GetComponent<Renderer>();
            CleanUpRendererComponent(renderer);

            _hasanimations = config.hasanimations;

            _currsprite = Game.ctx.materials.animStates.Allocate();
            _currsprite.SetCaches(renderer, filter);

            _currmask = Game.ctx.materials.animStates.Allocate();
            _currmask.SetCaches(renderer, filter);

            bool needsanim = config.hasanimations;
            if (needsanim) {
                // forcerestart is true so a sprite is picked even if _animname already equals the
                // default.
                SetAnimation(SpriteComponent.DEFAULT_ANIMATION, true);
            }

            bool needslayout = config.haslayouts;
            if (needslayout) {
                // layout sprite parent should be invisible
                renderer.enabled = false;
                // activate default layout...
                ActivateLayout(DEFAULT_LAYOUT);
            }

            // These calls give the meshes initial white vertex colors and tangents with zero
            // highlight. The layout children created just above receive them too.
            ClearColor();
            ClearHighlight();
        }

        public override void OnBeforeDestroyed()
        {
            // Deactivating all layouts first destroys the border and layout children and frees
            // their states, before this component's own two states go back to the pool.
            DeactivateAllLayouts();
            Game.ctx.materials.animStates.Free(_currsprite);
            Game.ctx.materials.animStates.Free(_currmask);
            // Nulling these fields stops later calls from reaching pooled objects that may already
            // be reused elsewhere.
            _currsprite = _currmask = null;

            base.OnBeforeDestroyed();
        }

        // Manual dispatching of frame updates.
        // This is simple and avoids many gameobjects.
        private void Start()
        {
            // Writes the initial UVs for the sprite picked in OnAfterCreated, before any frame has
            // advanced.
            UpdateFrame();
        }

        private void Update()
        {
            var dt = Game.ctx.clock.deltaTimeSim;
            // Checking isValid skips frame advancing when PickNewSprite found no sprite
            // definition.
            if (_hasanimations && _currsprite.isValid)
            {
                UpdateAnimationsFrames(dt);
            }

            if (_hasanimatedlayouts)
            {
                RefreshLayoutPieces(dt);
            }
        }

        private void UpdateAnimationsFrames(float deltaSimSeconds)
        {
            bool frameadvanced = _currsprite.AdvanceFrame(deltaSimSeconds);
            // The mask is synced to the sprite's frame on every step, so its UVs in uv2 stay
            // aligned with the sprite UVs in uv.
            _currmask.CopyFrameState(_currsprite);

            if (frameadvanced)
            {
                UpdateFrame();
            }

            _secondsToNextRandomSprite -= deltaSimSeconds;
            if (_secondsToNextRandomSprite <= 0)
            {
                // If the countdown overshoots, the overshoot is carried forward and then clamped
                // at zero. PickNewSprite usually overwrites this value, so it only remains when
                // PickNewSprite returns early.
                _secondsToNextRandomSprite += _currsprite.anim.playhours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
                _secondsToNextRandomSprite = (_secondsToNextRandomSprite > 0) ? _secondsToNextRandomSprite : 0;
                PickNewSprite();
            }
        }

        public void RandomizeFrame(MideTra.Math.Xorshift rng)
        {
            if (_currsprite.isValid) {
                _currsprite.RandomizeFrame(rng);
                // Only the frame index is copied here, unlike the full CopyFrameState used during
                // normal advancing.
                _currmask.frame = _currsprite.frame;
            }
        }

        private void UpdateFrame()
        {
            if (_currsprite.isValid) {
                // Sprite UVs go to the first channel and mask UVs to the second channel of the
                // same mesh. An invalid mask writes an empty array into uv2.
                UpdateUVs(_currsprite, true, false);
                UpdateUVs(_currmask, false, true);
            }
        }

        /// <summary>
        /// Computes the four corner UVs of the current frame. Frames sit side by side horizontally
        /// starting at spritedef.frame, whose y is measured from the top, so v is flipped. Example:
        /// a 512x256 texture, a 32x64 frame, spritedef.frame at (64,0) and frame 2 give w=0.0625,
        /// h=0.25, u=0.25, v=0.75.
        /// </summary>
        static void UpdateUVs(AnimationState state, bool setuv = true, bool setuv2 = false)
        {
            var uvs = tmp_nouvs;

            if (state.isValid)
            {
                // Update the underlying mesh UVs, based on currsprite.
                SpriteDefinition spritedef = state.spritedef;
                Texture texture = state.renderer.sharedMaterial.mainTexture;
                bool hflip = state.anim.hflip;

                float w = state.rawframew / texture.width;
                float h = state.rawframeh / texture.height;
                float u = spritedef.frame.x / texture.width + state.frame * w;
                float v = 1f - (spritedef.frame.y / texture.height + h);

                // With hflip, u0 and u1 swap, which mirrors the image horizontally.
                var u0 = (hflip ? u : u + w);
                var u1 = (hflip ? u + w : u);
                var v0 = v;
                var v1 = v + h;

                // Without hflip, vertex 0 gets (u,v) and vertex 1 gets (u+w,v+h). Vertices 2 and 3
                // take the other two corners, so the order must match the mesh's four-vertex
                // layout.
                tmp_uvs[0].Set(u1, v0);
                tmp_uvs[1].Set(u0, v1);
                tmp_uvs[2].Set(u0, v0);
                tmp_uvs[3].Set(u1, v1);

                uvs = tmp_uvs;
            }

            var mesh = state.mf.mesh;
            if (setuv) {
                mesh.uv = uvs;
            }
            if (setuv2) {
                mesh.uv2 = uvs;
            }
        }

        /// <summary>
        /// One color per vertex, which assumes four-vertex meshes. The array is reused on every
        /// SetColor call.
        /// </summary>
        private Color[] tmp_colors = new Color[] {
            Color.black, Color.black, Color.black, Color.black
        };

        #region Color

        /// <summary>
        /// Writes the color to the animated mesh and to every child that has a MeshFilter, which
        /// includes both border and layout pieces.
        /// </summary>
        public void SetColor(global::UnityEngine.Color c)
        {
            for (int i = 0, len = tmp_colors.Length; i < len; ++i) {
                tmp_colors[i] = c;
            }

            if (config.hasanimations) {
                _currsprite.mf.mesh.colors = tmp_colors;
            }

            // Iterating over the child transforms means color only reaches pieces that exist now.
            // Pieces created later by a layout rebuild are not recolored.
            if(config.haslayouts) {
                // Set Color For Each of the Children
                for (int i = 0, len = transform.childCount; i < len; i++)
                {
                    var child = transform.GetChild(i);
                    MeshFilter childMeshFilter = child.GetComponent<MeshFilter>();
                    if (childMeshFilter != null) {
                        childMeshFilter.mesh.colors = tmp_colors;
                    }
                }
            }
        }

        public void ClearColor()
        {
            SetColor(Color.white);
        }

        /// <summary>
        /// The array must hold at least four bytes, used in r, g, b, a order.
        /// </summary>
        public void SetColorPaletteIndices(byte[] indices)
        {
            // yucky shim
            SetColorPaletteIndices(indices[0], indices[1], indices[2], indices[3]);
        }

        // Note: be careful time this in loops, could be exploding garbage...
        public void SetColorPaletteIndices(byte r, byte g, byte b, byte a)
        {
            // The palette indices travel as vertex colors; converting Color32 to Color divides
            // each byte by 255. Only the animated mesh is updated, not the layout children.
            var color = new Color32(r, g, b, a);
            if (config.hasanimations) {
                _currsprite.mf.mesh.colors = new Color[] { color, color, color, color };
            }
        }

        public void SetHighlight(float amount = 0.2f)
        {
            _shaderhighlight = amount;
            RefreshShaderHighlightAndAlpha();
        }

        public void ClearHighlight()
        {
            SetHighlight(0f);
        }

        public void SetAlpha(float amount)
        {
            _shadermaxalpha = amount;
            RefreshShaderHighlightAndAlpha();
        }

        #endregion // Color

        /// <summary>
        /// Maps grime between the threshold and 1 onto 0 to 1. For example, threshold 0.5 and grime
        /// 0.75 give 0.5. MathUtil.Interpolate then applies its 0.1 and 0.4 arguments to that
        /// value. Grime below the threshold gives zero alpha.
        /// </summary>
        public void SetGrimeAlphaFromGrime(float grime, float threshold)
        {
            if (grime < threshold) {
                _grimealpha = 0f;
            }
            else {
                float grimepercent = (grime - threshold) / (1.0f - threshold);
                _grimealpha = MathUtil.Interpolate(grimepercent, 0.1f, 0.4f);
            }

            RefreshShaderHighlightAndAlpha();
        }

        /// <summary>
        /// Packs the shader values into the tangent vector: z holds alpha and w holds highlight.
        /// Grime pieces get their alpha multiplied by _grimealpha, while border pieces are left
        /// unchanged.
        /// </summary>
        private void RefreshShaderHighlightAndAlpha()
        {
            for (int i = 0; i < tmp_tangents.Length; i++) {
                ref Vector4 vec = ref tmp_tangents[i];
                vec = new Vector4(0, 0, _shadermaxalpha, _shaderhighlight);
            }

            for (int i = 0; i < tmp_grime_tangents.Length; i++) {
                ref Vector4 vec = ref tmp_grime_tangents[i];
                vec = new Vector4(0, 0, _grimealpha * _shadermaxalpha, _shaderhighlight);
            }

            if (config.hasanimations) {
                _currsprite.mf.mesh.tangents = tmp_tangents;
            }

            if (config.haslayouts) {
                for (int i = 0, len = transform.childCount; i < len; i++) {
                    Transform child = transform.GetChild(i);
                    var comp = child.GetComponent<LayoutSubsprite>();

                    if(comp == null) {
                        continue;
                    }

                    if(comp.type == LayoutPieceType.LayoutPiece) {
                        comp.state.mf.mesh.tangents = tmp_tangents;
                    }
                    else if(comp.type == LayoutPieceType.GrimePiece) {
                        comp.state.mf.mesh.tangents = tmp_grime_tangents;
                    }
                }
            }

        }

        /// <summary>
        /// Returns true only when a new sprite was picked. Repeating the current name without
        /// forcerestart keeps the running frame and countdown.
        /// </summary>
        public bool SetAnimation(string name, bool forcerestart = false, SpriteConfig.SpritePicker picker = null)
        {
            if ((name != _animname) || forcerestart) {
                _animname = name;
                PickNewSprite(picker);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Chooses a random entry for _animname and points both states at its atlas, sprite and
        /// optional mask, with a null mask definition when there is none. It then sets the shared
        /// material, the size and position, and the countdown to the next random pick.
        /// </summary>
        private void PickNewSprite(SpriteConfig.SpritePicker picker = null)
        {
            string name = _animname;

            if (name == null) {
                return;
            }

            // select material and atlas.
            MaterialManager matman = Game.ctx.materials;
            EntityTemplate template = _entity.config;

            // ask the config to pick a new animation candidate based on who we are and what the
            // optional picker wants us to do.
            AnimationEntry newanim = config.FindRandomAnimationEntry(name, picker);
            // If no entry exists for the name, a warning is logged and the previous sprite and
            // countdown are left in place.
            if(newanim == null) {
                Logger.Warning("Invalid animation " + name + " for entity " + _entity.GetUniqueName());
                return;
            }

            MaterialName matname = newanim.FindAtlasName(config);
            Atlas newatlas = matman.GetAtlas(matname, template, newanim.img);
            SpriteDefinition newsprite = matman.GetSprite(matname, template, newanim.img);
            SpriteDefinition newmask = (newanim.mask != null) ? matman.GetSprite(matname, template, newanim.mask) : null;

            _currsprite.SetState(newatlas, newanim, newsprite);
            _currmask.SetState(newatlas, newanim, newmask);

            // Set the correct material - at this point it's offically shared!
            _currsprite.renderer.sharedMaterial = matman.GetMaterial(matname, template, newanim.img);

            // update our sizing and internal positioning.
            if (_currsprite.isValid) {
                // The world size comes from the scaled frame dimensions. SetScale already calls
                // MoveAnimation when the size changes; the explicit call below covers a same-size
                // sprite with a different dx, dy or depth.
                SetScale(_currsprite.scaledframew, _currsprite.scaledframeh);
                MoveAnimation(_rawpos);
            }

            // prepare for countdown - some animations play forever.
            if (newanim.IsPlayingForever) {
                _secondsToNextRandomSprite = float.PositiveInfinity;
            }
            else {
                _secondsToNextRandomSprite = newanim.playhours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR;
            }
        }

        public void MoveAnimation(WorldPos pos)
        {
            MoveAnimation(new Vector2(pos.x, pos.y));
        }

        /// <summary>
        /// Places the quad's center from the raw position. Example: scale 32x48, dx and dy of 0,
        /// centerx false and pos (10,20) give (26,44). Depth comes from the entry's layer or from
        /// the override.
        /// </summary>
        public void MoveAnimation(Vector2 pos)
        {
            _rawpos = pos;
            Vector2 offset = FindAnimationOffset();
            float depth = (_currsprite.anim == null) ? 0 : _currsprite.anim.layerdepth;
            if(_hasLayerOverride) {
                depth = AnimationEntry.FindDepth(_layerOverride);
            }
            transform.position = new Vector3(pos.x + offset.x, pos.y + offset.y, depth);
        }

        private Vector2 FindAnimationOffset()
        {
            if (_currsprite.anim != null)
            {
                // When centerx is false, the x offset adds half the width so the raw x becomes the
                // left edge. y always adds half the height, so the raw y is the bottom edge.
                return new Vector2(
                    ((!config.centerx) ? _scale.x / 2 : 0) + _currsprite.anim.dx,
                    _scale.y / 2 + _currsprite.anim.dy);
            }
            else
            {
                return new Vector2(0, 0);
            }
        }

        public Vector3 GetAnimationPosition()
        {
            return _rawpos;
        }

        public Vector3 GetAnimationTopPosition()
        {
            // Adds the full sprite height to the raw bottom position. The Vector2 is widened to a
            // Vector3 with z=0.
            return _rawpos + Vector2.up * _scale.y;
        }

        /// <summary>
        /// Tests the point against a box of the current size centered on the transform, so it
        /// depends on MoveAnimation having run. Points on the edge count as inside.
        /// </summary>
        public bool IsPointInsideAnimation(Vector2 point)
        {
            var pos = transform.position;
            var halfW = _scale.x / 2;
            var halfH = _scale.y / 2;
            return point.x >= pos.x - halfW && point.x <= pos.x + halfW && point.y >= pos.y - halfH && point.y <= pos.y + halfH;
        }

        /// <summary>
        /// Does nothing when the size is unchanged. Otherwise it rescales, repositions, and
        /// rewrites the UVs.
        /// </summary>
        public void SetScale(float x, float y)
        {
            if (_scale.x != x || _scale.y != y) {
                _scale = new Vector3(x, y, 1);
                transform.localScale = _scale;
                MoveAnimation(_rawpos);
                UpdateFrame();
            }
        }

        #region Borders & Layouts

        /// <summary>
        /// Sets the world z of layout pieces only, not borders. The next SetPiece resets z from
        /// each entry's layerdepth.
        /// </summary>
        public void SetLayoutPiecesDepth(float z)
        {
            for (int i = 0, len = _layoutPieces.Count; i < len; ++i)
            {
                var sub = _layoutPieces[i];
                var pos = sub.transform.position;
                pos.z = z;
                sub.transform.position = pos;
            }
        }

        public void ToggleLayout(LayoutType layout, bool activate)
        {
            if (activate) {
                ActivateLayout(layout);
            }
            else {
                DeactivateLayout(layout);
            }
        }

        public void ActivateLayout(LayoutType layout)
        {

            if (config.haslayouts)
            {
                // A rebuild happens only when the stack reports a change. Activating a type that
                // is already active leaves the pieces alone.
                var changed = _layouts.Activate(layout);
                if (changed) {
                    // The tangents are refreshed after every rebuild because pieces reused with
                    // new settings would otherwise keep their old shader values.
                    ReinitializeLayoutPieces(false);
                    RefreshShaderHighlightAndAlpha();
                }
            }
        }

        public void DeactivateLayout(LayoutType layout)
        {

            if (config.haslayouts)
            {
                var changed = _layouts.Deactivate(layout);
                if (changed) {
                    ReinitializeLayoutPieces(false);
                    RefreshShaderHighlightAndAlpha();
                }
            }
        }

        public void DeactivateAllLayouts()
        {
            if (config.haslayouts)
            {
                var changed = _layouts.DeactivateAll();
                if(changed) {
                    // With shutdown set, the rebuild removes all borders and layout pieces. No
                    // tangent refresh is needed since no pieces remain.
                    ReinitializeLayoutPieces(true);
                }
            }
        }

        ///
        /// Allows the system to pick a layout by name.  Useful for things like posters which are
        /// trying to pick a random picture but need to stay internally synchronized.
        ///
        public bool ForceLayoutName(string name)
        {
            if (name == null) {
                _layoutOverride = null;
                return true;
            }

            if (config.haslayouts) {
                if(config.layouts.Contains(name)) {
                    _layoutOverride = name;
                    return true;
                }
            }

            Logger.Warning("Invalid forced layout name: " + name + " - not declared in template for " + _entity.GetUniqueName() );
            _layoutOverride = null;
            return false;
        }

        public string GetActiveLayoutName()
        {
            if(_layoutOverride != null) {
                // If we forced a layout, override all the other ways we determine layout.
                return _layoutOverride;
            }

            if(!config.haslayouts) {
                return null;
            }

            if(config.layouts.Count == 1) {
                return config.layouts[0];
            }

            // With several layouts, the entity id picks one at a fixed position, so the same
            // entity always gets the same layout. Example: id 7 with 3 layouts gives index 1.
            int layoutoffset = _entity.id % config.layouts.Count;
            return config.layouts[layoutoffset];
        }

        public LayoutDefinition FindActiveLayout()
        {
            string layout = GetActiveLayoutName();
            if(layout == null) {
                return null;
            }

            return Game.ctx.layouts.GetLayoutsUnsafeOrNull(layout, _entity.config);
        }

        private List<AnimationEntry> GetActiveLayoutEntries()
        {
            string layoutname = GetActiveLayoutName();
            if(layoutname == null) {
                return null;
            }

            // The pieces depend on both the layout name and the topmost active layout type.
            return Game.ctx.layouts.GetLayoutPieces(layoutname, _layouts.top, _entity.config);
        }

        /// <summary>
        /// Adjusts the number of child quads to match the entries, then rewrites every piece. A
        /// null entry list or a shutdown leaves zero pieces.
        /// </summary>
        private void ReinitializeLayoutPieces(bool shutdown)
        {
            // first ensure we have borders ONLY if they need to be there
            EnsureBorderPieceCount(shutdown);

            // ensure layout sprite count
            var layoutEntries = GetActiveLayoutEntries();
            var desiredCount = (layoutEntries == null || shutdown) ? 0 : layoutEntries.Count;
            bool hadChange = EnsureLayoutPieceCount(desiredCount);
            SetLayoutPieces(desiredCount, layoutEntries);

            // Reset our material, incase we had changed it somehow...
            if (hadChange) {
                RefreshShaderHighlightAndAlpha();
            }
        }

        private void EnsureBorderPieceCount(bool shutdown)
        {
            // Borders are added once as a complete set, or removed entirely; a partial set is
            // never topped up.
            bool wantsBorders = !shutdown && (config.borders != BordersType.None);
            bool hasBorders = _borderPieces.Count > 0;

            if(wantsBorders && !hasBorders) {
                AddBorder();
            }

            if(!wantsBorders) {
                if(hasBorders) {
                    RemoveBorder();
                }
            }
        }

        // This function does NOT set _all_ the state on the new component, it just adds it to the stack.
        private bool EnsureLayoutPieceCount(int desiredCount)
        {
            var changeCount = desiredCount - _layoutPieces.Count;
            var hadChange = (changeCount != 0);

            while(changeCount != 0) {
                if(changeCount > 0) {
                    CreateLayoutPiece();
                    --changeCount;
                }
                else {
                    RemoveLayoutPiece();
                    ++changeCount;
                }
            }

            return hadChange;
        }

        public void ForEachLayoutPiece(System.Action<LayoutSubsprite> proc)
        {
            _layoutPieces.ForEach(proc);
        }

        /// <summary>
        /// Creates a bare quad without a collider, parented to this transform with its local values
        /// kept. It starts with the parent's current material until SetPiece assigns the real one.
        /// </summary>
        private GameObject CreateLayoutPiece()
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            // Object.Destroy is deferred until the end of the frame, so the collider briefly still
            // exists.
            UnityEngine.Object.Destroy(go.GetComponent<Collider>());

            // by doing this we integrate with the system that sets the tangents on animated
            // sprites. This is a NOOP for anything that isn't a SharedMaterial AnimationMaterial.
            var renderer = go.GetComponent<Renderer>();
            CleanUpRendererComponent(renderer);
            renderer.sharedMaterial = _currsprite.renderer.sharedMaterial;

            // position is set afterwards.
            go.transform.SetParent(transform, false);

            // attach MonoBehaviour to help along animations.
            var component = go.AddComponent<LayoutSubsprite>();
            component.Initialize(LayoutPieceType.LayoutPiece);
            _layoutPieces.Add(component);
            return go;
        }

        private void RemoveLayoutPiece()
        {
            if (_layoutPieces.Count <= 0) {
                return;
            }

            var last = _layoutPieces[_layoutPieces.Count - 1];
            _layoutPieces.RemoveAt(_layoutPieces.Count - 1);

            // The piece's pooled state is returned here. Nulling the reference makes IsAnimated
            // return false for this piece.
            Game.ctx.materials.animStates.Free(last.state);
            last.state = null;

            // Detaching before the deferred Destroy takes the piece out of transform.childCount
            // right away, so SetColor and the tangent refresh no longer see it.
            last.transform.SetParent(null);
            UnityEngine.Object.Destroy(last.gameObject);
        }

        // This function does set _all_ state on the sub pieces, as well as being apprised of all
        // of them as a group.
        private void SetLayoutPieces(int count, List<AnimationEntry> entries)
        {
            // count must not exceed either _layoutPieces.Count or entries.Count.
            // ReinitializeLayoutPieces ensures this by resizing the pieces to entries.Count first.
            for (int i = 0; i < count; i++)
            {
                LayoutSubsprite current = _layoutPieces[i];
                SetPiece(current, entries[i]);
            }

            _hasanimatedlayouts = _layoutPieces.Any(LayoutSubsprite.IsAnimated);
            // Advances by zero time, so pieces only get new UVs where AdvanceFrame reports a frame
            // change.
            RefreshLayoutPieces(0f);
        }

        private void RefreshLayoutPieces(float deltaSimSeconds)
        {
            for (int i = 0, len = _layoutPieces.Count; i < len; ++i)
            {
                var comp = _layoutPieces[i];
                var frameadvanced = comp.state.AdvanceFrame(deltaSimSeconds);
                if (frameadvanced)
                {
                    UpdateUVs(comp.state);
                }
            }
        }

        /// <summary>
        /// A piece on the Grime layer becomes a GrimePiece, which later receives the grime tangents
        /// instead of the normal ones.
        /// </summary>
        private void SetPiece(LayoutSubsprite sub, AnimationEntry entry)
        {

            MaterialManager matman = Game.ctx.materials;
            EntityTemplate template = _entity.config;

            MaterialName matname = entry.FindAtlasName(config);
            SpriteDefinition sprite = matman.GetSprite(matname, template, entry.img);
            Atlas atlas = matman.GetAtlas(matname, template, entry.img);

            sub.type = entry.layer == AnimationLayer.Grime ? LayoutPieceType.GrimePiece : LayoutPieceType.LayoutPiece;

            sub.state.SetState(atlas, entry, sprite);

            // Set the correct material - at this point it's offically shared!
            Renderer renderer = sub.gameObject.GetComponent<Renderer>();
            renderer.sharedMaterial = matman.GetMaterial(matname, template, entry.img);

            // Do sizing dependent on the size of the created sprite, and positioning as well.
            if (sub.state.isValid)
            {
                var spritewidth = sub.state.scaledframew;
                var spriteheight = sub.state.scaledframeh;

                sub.transform.localScale = new Vector3(spritewidth, spriteheight, 1);
                // Adding half the size places the entry's dx and dy at the piece's bottom-left
                // corner. Example: a 16x32 sprite with dx=4 and dy=0 sits at (12,16).
                sub.transform.localPosition = new Vector3(entry.dx + spritewidth / 2, entry.dy + spriteheight / 2, entry.layerdepth);
            }

            sub.gameObject.name = entry.img;
        }

        void RemoveBorder()
        {
            // Each border's pooled state is returned before its object is destroyed. The list is
            // cleared afterwards so EnsureBorderPieceCount sees no borders.
            for (int i = 0, len = _borderPieces.Count; i < len; ++i) {
                var sub = _borderPieces[i];
                Game.ctx.materials.animStates.Free(sub.state);
                sub.state = null;
                sub.transform.SetParent(null);
                UnityEngine.Object.Destroy(sub.gameObject);
            }
            _borderPieces.Clear();
        }

        /// <summary>
        /// Sizes the strips from the footprint in cells times Grid.CELLSIZE. Every border type
        /// except None gets top and bottom strips that are horizLength by padding. A left strip is
        /// added for Around and TopBottomLeft, and a right strip only for Around; side strips are
        /// borderLength by verticalLength.
        /// </summary>
        void AddBorder()
        {
            UnityEngine.Object prefab = Game.serv.resources.GetOrLoadGlobalResource(BORDERPREFAB);

            GridPos dims = _entity.config.placement.size;
            float w = dims.x * Grid.CELLSIZE.x;
            float h = dims.y * Grid.CELLSIZE.y;
            int borderLength = 6;
            int borderWidth = 2;
            int padding = 4;
            int innerPadding = 2;

            float horizLength = w;
            float verticalLength = h;

            var borders = config.borders;
            if(borders != BordersType.None)
            {
                // horizontal
                AddBorderAt(prefab, (w / 2), 0 + innerPadding, horizLength, padding);
                AddBorderAt(prefab, (w / 2), h - innerPadding, horizLength, padding);
            }

            if(borders == BordersType.Around || borders == BordersType.TopBottomLeft) {
                AddBorderAt(prefab, 0 + borderWidth, h / 2, borderLength, verticalLength);
            }

            if(borders == BordersType.Around) {
                AddBorderAt(prefab, w - borderWidth, h / 2, borderLength, verticalLength);
            }
        }

        /// <summary>
        /// The prefab must be a GameObject for the cast to succeed. Positions are local to this
        /// transform and depth comes from the Border layer.
        /// </summary>
        void AddBorderAt(UnityEngine.Object prefab, float cx, float cy, float w, float h)
        {
            float depth = AnimationEntry.FindDepth(AnimationLayer.Border);
            var go = UnityEngine.Object.Instantiate(prefab) as GameObject;
            go.transform.SetParent(transform, false);
            go.transform.localScale = new Vector3(w, h, 1);
            go.transform.localPosition = new Vector3(cx, cy, depth);

            // attach MonoBehaviour to help elaborate animations, tints, etc.
            var component = go.AddComponent<LayoutSubsprite>();
            // Border pieces also get a pooled state, but SetState is never called for them and
            // they never join _layoutPieces, so they do not animate.
            component.Initialize(LayoutPieceType.BorderPiece);
            _borderPieces.Add(component);
        }

        #endregion // Borders & Layouts
    }

    /// <summary>
    /// Each piece's state is taken from the pool in Initialize, and its owner must free it when
    /// removing the piece.
    /// </summary>
    public class LayoutSubsprite : MonoBehaviour
    {
        public LayoutPieceType type;
        public AnimationState state;

        public void Initialize(LayoutPieceType type)
        {
            var renderer = GetComponent<Renderer>();
            var filter = GetComponent<MeshFilter>();

            state = Game.ctx.materials.animStates.Allocate();
            state.SetCaches(renderer, filter);

            this.type = type;
        }

        /// <summary>
        /// Grime pieces count as layout pieces.
        /// </summary>
        public bool isLayoutPiece { get { return type == LayoutPieceType.LayoutPiece || type == LayoutPieceType.GrimePiece; } }
        public bool isBorderPiece { get { return type == LayoutPieceType.BorderPiece; } }


        /// <summary>
        /// Returns false once the state has been freed and nulled, or when the entry has no
        /// positive fps.
        /// </summary>
        public static bool IsAnimated(LayoutSubsprite sub) {
            return sub.state != null && sub.state.anim != null && sub.state.anim.fps > 0;
        }
    }
}
