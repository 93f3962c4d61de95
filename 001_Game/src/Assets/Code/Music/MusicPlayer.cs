/*
 * The scene's music player: looping music tracks (numbered from 1, in the order of the tracks
 * list) whose volumes the audio service sets, and the player's music and effects volume levels.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Music
{
    public class MusicPlayer : MonoBehaviour
    {
        public List<AudioSource> tracks = new List<AudioSource>();

        private float _music = 1f;
        private float _sfx = 1f;

        public float GetMusicVolume() { return _music; }
        public void SetMusicVolume(float volume) { _music = volume; }

        public float GetSFXVolume() { return _sfx; }
        public void SetSFXVolume(float volume) { _sfx = volume; }

        /// <summary>Sets the volume of track number track (from 1); unknown numbers are ignored.</summary>
        public void SetVolume(int track, float volume)
        {
            if (track >= 1 && track <= tracks.Count && tracks[track - 1] != null) {
                tracks[track - 1].volume = volume;
            }
        }

        public void StartAllTracks()
        {
            foreach (var source in tracks) {
                if (source != null) {
                    source.loop = true;
                    source.Play();
                }
            }
        }
    }
}
