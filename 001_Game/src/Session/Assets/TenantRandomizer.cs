using System.Collections.Generic;
using MideTra.Math;
using UnityEngine;

namespace Game.Session.Assets {
    /// <summary>
    /// An ambient tenant-sound emitter: while not muted, plays one of its clips, picked at
    /// random, every interval seconds. The SfxManager mutes emitters that no building near the
    /// camera claims.
    /// </summary>
    public class TenantRandomizer : MonoBehaviour {
        public List<AudioClip> clips;
        public float interval = 5f;
        public bool muted;

        private readonly Xorshift _rng = new Xorshift();
        private float _wait;

        void Start() {
            _rng.Init((uint)name.GetHashCode());
        }

        void Update() {
            if (muted || clips == null || clips.Count == 0) {
                return;
            }
            _wait -= Time.deltaTime;
            if (_wait <= 0f) {
                _wait = interval;
                GetComponent<AudioSource>().PlayOneShot(clips[(int)(_rng.Generate() % (uint)clips.Count)]);
            }
        }
    }
}
