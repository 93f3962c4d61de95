/*
 * Describes one sprite animation: its image, mask, atlas, layer, frame count, offsets, playback
 * rate and how long it plays. The static depth table gives each AnimationLayer a number, and the
 * layerdepth property reads that number from the table. FindAtlasName picks the entry's own atlas
 * when one is set, or else the atlas of the SpriteConfig passed in. ColorRanges and the layer
 * comparer are small helpers defined beside it.
 */
using System.Collections.Generic;
using Game.Session.Assets;
using Game.Session.Sim;
using MideTra.Math;
using UnityEngine;

namespace Game.Entities.Config {
    /// <summary>
    /// Each colour channel starts with the full 0 to 255 range.
    /// </summary>
    public class ColorRanges {
        public RandomRange r = new RandomRange(0, 255, (byte)1);
        public RandomRange g = new RandomRange(0, 255, (byte)1);
        public RandomRange b = new RandomRange(0, 255, (byte)1);

        public ColorRanges() {
        }
    }

    /// <summary>
    /// Compares layers by plain enum equality and hashes them by their integer value, so the depth
    /// dictionary can use this instead of the default comparer.
    /// </summary>
    public class AnimationLayerComparer : IEqualityComparer<AnimationLayer> {
        public bool Equals(AnimationLayer lhs, AnimationLayer rhs) {
            return lhs == rhs;
        }

        public int GetHashCode(AnimationLayer layer) {
            return (int)layer;
        }
    }

    public class AnimationEntry {
        /// <summary>
        /// Layers listed here run from BackdropFar at 500 down to Cursor at -100. FrontCloset and
        /// Pipes share -50, so the table does not decide which of those two comes first. A layer
        /// missing from this table makes any lookup throw KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<AnimationLayer, float> depths
            = new Dictionary<AnimationLayer, float>(new AnimationLayerComparer())
                                                    {
                                                        {AnimationLayer.BackdropFar, 500},
                                                        {AnimationLayer.BackdropClouds, 499},
                                                        {AnimationLayer.BackdropBedrock, 111},
                                                        {AnimationLayer.BackdropGround, 110},
                                                        {AnimationLayer.BackdropRocks, 109},
                                                        {AnimationLayer.BackdropPipe, 108},
                                                        {AnimationLayer.RightEndcap, 105},
                                                        {AnimationLayer.LotOverlay, 100},
                                                        {AnimationLayer.EmptyFloor, 90},
                                                        {AnimationLayer.LeftEndcap, 70},
                                                        {AnimationLayer.Wallpaper, 50},
                                                        {AnimationLayer.Grime, 45},
                                                        {AnimationLayer.Worker, 40},
                                                        {AnimationLayer.Deco, 30},
                                                        {AnimationLayer.Walker, 20},
                                                        {AnimationLayer.Foreground, 10},
                                                        {AnimationLayer.Border, 7},
                                                        {AnimationLayer.GridOverlay, 0},
                                                        {AnimationLayer.FrontCloset, -50},
                                                        {AnimationLayer.Pipes, -50},
                                                        {AnimationLayer.Cursor, -100},
                                                    };
        
        /// <summary>
        /// Reads the table directly with the indexer, so a layer that is not listed throws instead
        /// of returning a default.
        /// </summary>
        public static float FindDepth(AnimationLayer layer)
        {
            return depths[layer];
        }

        public MaterialName atlas;
        public string img;
        public string mask;
        public AnimationLayer layer = AnimationLayer.Wallpaper;
        public int framecount = 1;

        public float dx;
        public float dy;
        public float fps;
        public bool hflip;
        /// <summary>
        /// 32767 is the sentinel that IsPlayingForever checks, so an entry left at this default
        /// counts as playing forever.
        /// </summary>
        public float playhours = 32767;
        
        private float _cachedDepth;
        private bool _hasCached;

        public AnimationEntry() {}

        /// <summary>
        /// The first read saves the depth for the current layer and every later read returns that
        /// saved value. Changing layer after the first read therefore leaves layerdepth at the old
        /// depth.
        /// </summary>
        public float layerdepth
        {
            get {
                if (!_hasCached) {
                    _cachedDepth = AnimationEntry.depths[layer];
                    _hasCached = true;
                }
                return _cachedDepth;
            }
        }

        public bool IsPlayingForever { get { return playhours >= 32767f; } }

        /// <summary>
        /// An atlas of MaterialName.NONE means "not set", so the sprite config's atlas is used. For
        /// example, atlas = NONE with config.atlas = X returns X.
        /// </summary>
        public MaterialName FindAtlasName(SpriteConfig config)
        {
            var hasOwnAtlas = atlas != MaterialName.NONE;
            return hasOwnAtlas ? atlas : config.atlas;
        }
    }
}
