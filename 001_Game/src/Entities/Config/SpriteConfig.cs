using System;
using System.Collections.Generic;
using Game.Components;
using Game.Session.Assets;
using Game.Session.Entities.Config;
using MideTra.Math;

namespace Game.Entities.Config {
    /// <summary>
    /// How an entity is drawn: named animations (each a list of variants), or layouts named in
    /// the layout settings, in an atlas, with optional borders and a color palette.
    /// </summary>
    public class SpriteConfig : BaseConfig {
        /// <summary>
        /// Chooses one variant from an animation's entries.
        /// </summary>
        public delegate AnimationEntry SpritePicker(List<AnimationEntry> entries);

        public MaterialName atlas;
        public Dictionary<string, List<AnimationEntry>> animations;
        public List<string> layouts;
        public BordersType borders;
        public bool centerx;
        public ColorRanges colors;

        private static readonly Xorshift s_rng = MakeRng();

        public bool hasanimations { get { return animations != null && animations.Count > 0; } }
        public bool haslayouts { get { return layouts != null && layouts.Count > 0; } }

        public override Type GetComponentType() {
            return typeof(SpriteComponent);
        }

        /// <summary>
        /// Returns the picker's choice among the named animation's variants, or a random one
        /// without a picker; null when the name is unknown or has no variants.
        /// </summary>
        public AnimationEntry FindRandomAnimationEntry(string name, SpritePicker picker = null) {
            List<AnimationEntry> entries;
            if (animations == null || name == null || !animations.TryGetValue(name, out entries) || entries == null || entries.Count == 0) {
                return null;
            }
            if (picker != null) {
                return picker(entries);
            }
            return entries.Count == 1 ? entries[0] : entries[(int)(s_rng.Generate() % (uint)entries.Count)];
        }

        private static Xorshift MakeRng() {
            var rng = new Xorshift();
            rng.Init(1);
            return rng;
        }
    }
}
