/*
 * The scene's interface sound player: one clip per effect type, played at the player's effects
 * volume, and character voices through the CharacterEffects beside it.
 */
using System;
using System.Collections.Generic;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using UnityEngine;

namespace Assets.Code.Music
{
    public class UIEffectsMixer : MonoBehaviour
    {
        [Serializable]
        public class Effect
        {
            public UIEffectType type;
            public AudioClip clip;
        }

        public List<Effect> effects = new List<Effect>();

        private AudioSource _source;
        private CharacterEffects _characters;

        void Start()
        {
            _source = GetComponent<AudioSource>();
            _characters = GetComponentInChildren<CharacterEffects>();
        }

        public void PlayUIFX(UIEffectType fx)
        {
            Effect effect = effects.Find(e => e.type == fx);
            if (effect == null || effect.clip == null || _source == null) {
                return;
            }
            _source.PlayOneShot(effect.clip, Game.Game.serv.audio.GetSFXVolume());
        }

        /// <summary>The voice of a peep when clicked, happy or not; its id picks the clip.</summary>
        public void PlayCharacterFX(Entity e, bool happy)
        {
            if (_characters == null || e == null || e.data.peep == null) {
                return;
            }
            _characters.PlayCharacterFX(e.data.peep.gender == Gender.M, false, happy, e.id);
        }
    }
}
