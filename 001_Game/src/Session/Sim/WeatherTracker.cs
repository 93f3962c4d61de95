/*
 * Drives a rain level between 0 and 1 that eases toward a goal, and sets scene fog and a rain
 * particle object from that level. On each hour change, rain may start at 6 with the configured
 * daily probability, and it stops at 22. Update moves the level toward the goal by 0.05 per second
 * of sim time. It also simulates the particles by hand while they are shown. Initialize must run
 * before Update, since both use the instantiated rain object.
 */
using System;
using Game.Session;
using Game.Util;
using UnityEngine;
using Game.UI.Session;

namespace Game.Session.Sim {
    public class WeatherTracker {
        private const string RAIN_PREFAB_NAME = "RainMan";
        private const int RAIN_START_HOUR = 6;
        private const int RAIN_END_HOUR = 22;

        public const float fogdelta = 0.5f;
        public const float fogmin = 0.5f;
        public const float fogmax = 1.0f;

        /// <summary>
        /// Rain level change per second of sim time.
        /// </summary>
        private float speed = 0.05f;
        /// <summary>
        /// MakeRainDecision only sets 0 or 1, but debugRainGoal accepts any value.
        /// </summary>
        private float raingoal = 0f;
        private float rainnow = 0f;

        private GameObject _raingo;
        private ParticleSystem _rainemitter;

        public WeatherTracker() {
        }

        internal void Initialize(Vector3 pos, float bgwidth) {
            var rainobj = Game.serv.resources.GetOrLoadGlobalResource(RAIN_PREFAB_NAME);
            _raingo = GameObject.Instantiate(rainobj) as GameObject;
            _raingo.name = "rain_fx";

            // Rain it a rectangle thats the x-scale * (background width / 1000)
            // The original rain mover was made with 1000 unity pixels in mind

            float xscale = bgwidth / 1000f;

            // HACK ... increase when xscale is bigger-than-usual
            // Grr, i was expecting this to work out to just xscale, but we need more mustard here
            xscale *= 2;
            _raingo.transform.localPosition = pos;
            // With bgwidth 1500 the x scale becomes 3.
            _raingo.transform.localScale = new Vector3(xscale, _raingo.transform.localScale.y, _raingo.transform.localScale.z);
            _rainemitter = _raingo.GetComponent<ParticleSystem>();
            // Starts hidden; the visuals update then sets fog for the initial level of 0.
            _raingo.SetActive(false);

            UpdateRainVisuals();
        }

        internal void Release() {
            _rainemitter = null;
            GameObject.Destroy(_raingo);
            _raingo = null;
        }

        internal void Update() {
            if (Game.ctx.clock.DidHourChangeOnLastFrame(0f)) {
                MakeRainDecision();
            }
            
            // Update rain calcs
            float delta = raingoal - rainnow;
            if (delta != 0f) {
                UpdateCurrentRain(delta);
            }
            if (_raingo.activeSelf) {
                // Advances by sim time, with children and without restarting, so particles follow
                // the game clock.
                _rainemitter.Simulate(Game.ctx.clock.deltaTimeSim, true, false);
            }
        }

        public float currentRain {
            get { return rainnow; }
        }

        public float debugRainGoal {
            get { return raingoal; }
            set { raingoal = value; }
        }

        private MideTra.Math.IRandom GetRng() {
            return Game.ctx.sim.player.GetRng("weather");
        }

        private void MakeRainDecision() {
            int hour = Game.ctx.clock.currentHourOfDay;
            if (hour == RAIN_END_HOUR && raingoal > 0f) {
                raingoal = 0f;
            }
            // Only a goal of exactly 0 gets the daily roll.
            if (hour == RAIN_START_HOUR && raingoal == 0f) {
                float probability = Game.serv.globals.settings.world.weather.dailyrainprobability;
                if (GetRng().GenerateFloat() < probability) {
                    raingoal = 1f;
                    OneTimeHintUtil.ShowHint("hints.rain");
                }
            }
        }

        private void UpdateCurrentRain(float delta) {
            // With deltaTimeSim 1 the step is 0.05: from 0.3 toward 1 the level becomes 0.35,
            // while from 0.97 the remaining 0.03 fits in one step and it snaps to 1. With zero sim
            // time the level stays put.
            float speed_now = Game.ctx.clock.deltaTimeSim * speed;
            float change = MathUtil.Clamp(delta, -speed_now, speed_now);
            float new_now = MathUtil.Clamp(Math.Abs(delta) <= speed_now ? raingoal : rainnow + change, 0f, 1f);

            // For floating point safety, our change is quite small, so dont do visual updates every time
            bool bigchange = Math.Abs(new_now - rainnow) > 0.0001 || new_now == raingoal;
            if (bigchange) {
                rainnow = new_now;
                UpdateRainVisuals();
            }
        }

        private void UpdateRainVisuals() {
            UpdateFog();
            UpdateRainParticles();
        }

        internal void UpdateFog() {
            // The end distance sits fogdelta past the start, so a start of 0.6 ends at 1.1; fog is
            // on only while the start is below fogmax.
            float newfog = MathUtil.Interpolate(rainnow, fogmax, fogmin);
            RenderSettings.fogStartDistance = newfog;
            RenderSettings.fogEndDistance = newfog + fogdelta;
            bool fogon = RenderSettings.fog;
            bool turnon = newfog < fogmax;  // ie: there is some fog active
            if (turnon && !fogon) {
                RenderSettings.fog = true;
            }
            if (!turnon && fogon) {
                RenderSettings.fog = false;
            }
        }

        internal void UpdateRainParticles() {
            // Particles show only above 0.9, late in the ramp toward full rain.
            bool turnon = rainnow > 0.9;
            bool play = _raingo.activeSelf;
            if (turnon && !play) {
                _raingo.SetActive(true);
            }
            if (!turnon && play) {
                _raingo.SetActive(false);
            }
        }
    }
}
