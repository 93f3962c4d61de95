/*
 * Plays a short character voice clip through the AudioSource on the same GameObject, choosing one
 * of six inspector-filled clip lists by child, gender and mood. Start caches that source and
 * shuffles each list once with a fixed seed, so PlayCharacterFX relies on Start having run. After
 * that, an id picks a clip from the chosen list and wraps around past its length.
 */
using System.Collections.Generic;
using UnityEngine;
using MideTra.Math;
using Logger = Game.Logger;
 
namespace Assets.Code.Music
{
    public class CharacterEffects : MonoBehaviour
    {
        public List<AudioClip> ChildClick;
        public List<AudioClip> ChildUnhappy;

        public List<AudioClip> FemaleClick;
        public List<AudioClip> FemaleUnhappy;

        public List<AudioClip> MaleClick;
        public List<AudioClip> MaleUnhappy;

        AudioSource _source;

        void Start()
        {
            _source = this.GetComponent<AudioSource>();

            IRandom rng = new Xorshift();
            rng.Init(1);
            rng.Shuffle(ChildClick);
            rng.Shuffle(ChildUnhappy);
            rng.Shuffle(FemaleClick);
            rng.Shuffle(FemaleUnhappy);
            rng.Shuffle(MaleClick);
            rng.Shuffle(MaleUnhappy);
        }

        internal void PlayCharacterFX(bool male, bool child, bool happy, int id)
        {
            List<AudioClip> pick;

            if (happy)
            {
                // Child takes precedence over male, so a male child still gets the Child list.
                pick = child ? ChildClick : male ? MaleClick : FemaleClick;
            }
            else
            {
                pick = child ? ChildUnhappy : male ? MaleUnhappy : FemaleUnhappy;
            }

            if (pick == null || pick.Count == 0)
            {
                Logger.Warning($"Invalid character fx for params M{male} C{child} H{happy} I{id}");
                return;
            }

            // repeats
            var full = pick.Count;
            // C# % keeps the sign of id, so id must be non-negative. For example, id 7 with 3
            // clips gives index 1, so ids cycle through the shuffled list.
            int choice = id % full;

            AudioClip c = pick[choice];
            _source.PlayOneShot(c);
        }
    }
}
