/*
 * Groups of interchangeable sound effects: the snap sounds of each kind of construction and the
 * demolition sounds, from which one is picked at random each time.
 */
using System.Collections.Generic;

namespace Assets.Code.Music
{
    /// <summary>
    /// Each list groups the numbered variants of one sound in order, so index 0 holds variant 1.
    /// </summary>
    public static class UIEffects
    {
        /// <summary>
        /// The seven snap groups, from general construction through bulldozer, hold four variants
        /// each.
        /// </summary>
        public static readonly List<UIEffectType> CONSTRUCTION_SNAP = new List<UIEffectType> {
            UIEffectType.ConstructionSnap1, UIEffectType.ConstructionSnap2, UIEffectType.ConstructionSnap3, UIEffectType.ConstructionSnap4 };
        public static readonly List<UIEffectType> ADDPOWER_SNAP = new List<UIEffectType> {
            UIEffectType.AddPowerSnap1, UIEffectType.AddPowerSnap2, UIEffectType.AddPowerSnap3, UIEffectType.AddPowerSnap4 };
        public static readonly List<UIEffectType> ADDPHONE_SNAP = new List<UIEffectType> {
            UIEffectType.AddPhoneSnap1, UIEffectType.AddPhoneSnap2, UIEffectType.AddPhoneSnap3, UIEffectType.AddPhoneSnap4 };
        public static readonly List<UIEffectType> ADDCABLE_SNAP = new List<UIEffectType> {
            UIEffectType.AddCableSnap1, UIEffectType.AddCableSnap2, UIEffectType.AddCableSnap3, UIEffectType.AddCableSnap4 };
        public static readonly List<UIEffectType> ADDWATER_SNAP = new List<UIEffectType> {
            UIEffectType.AddWaterSnap1, UIEffectType.AddWaterSnap2, UIEffectType.AddWaterSnap3, UIEffectType.AddWaterSnap4 };
        public static readonly List<UIEffectType> ADDGAS_SNAP = new List<UIEffectType> {
            UIEffectType.AddGasSnap1, UIEffectType.AddGasSnap2, UIEffectType.AddGasSnap3, UIEffectType.AddGasSnap4 };
        public static readonly List<UIEffectType> BULLDOZER_SNAP = new List<UIEffectType> {
            UIEffectType.BulldozerSnap1, UIEffectType.BulldozerSnap2, UIEffectType.BulldozerSnap3, UIEffectType.BulldozerSnap4 };
        /// <summary>
        /// The major and minor demolition groups hold three variants each, so code that chooses
        /// within a group must use that list's own Count rather than assume four.
        /// </summary>
        public static readonly List<UIEffectType> DESTROY_MAJOR = new List<UIEffectType> {
            UIEffectType.DestroyDeleteMajor1, UIEffectType.DestroyDeleteMajor2, UIEffectType.DestroyDeleteMajor3 };
        /// <summary>
        /// Minor demolition has its own three-variant group, parallel to the major one above.
        /// </summary>
        public static readonly List<UIEffectType> DESTROY_MINOR = new List<UIEffectType> {
            UIEffectType.DestroyDeleteMinor1, UIEffectType.DestroyDeleteMinor2, UIEffectType.DestroyDeleteMinor3 };
    }
}
