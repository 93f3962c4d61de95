/*
 * Runs one fireworks particle system on the sim clock. StartFireworks instantiates it from a
 * global resource and sets its end time to the system's duration plus 7 sim seconds. Update
 * advances it by the sim delta until that time passes, then StopFireworks destroys it. A start
 * call while one is running is ignored and does not extend the end time.
 */
using Game.Services;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Util;
using UnityEngine;
using System;


namespace Game.Session.Sim
{
    public class Fireworks
    {
        const string FIREWORKS_PREFAB = "Fireworks";
        float _endtime =0f;
        private ParticleSystem _fireworks;

        public Fireworks()
        {
        }

        public void Initialize()
        {
        }

        public void Release()
        {
            StopFireworks();
        }

        public void Update()
        {
            if (_fireworks == null)
                return;

            if (Game.ctx.clock.elapsedSimSeconds > _endtime)
                StopFireworks();
            else
            {
                // Stepped by hand with the sim delta, children included and without restarting, so
                // the effect speeds up, slows or pauses with the sim clock.
                _fireworks.Simulate(Game.ctx.clock.deltaTimeSim, true, false);
            }
        }

        public void StartFireworks()
        {
            if (_fireworks != null)
                return;

            UnityEngine.Object prefab = Game.serv.resources.GetOrLoadGlobalResource(FIREWORKS_PREFAB);
            GameObject go = UnityEngine.Object.Instantiate(prefab) as GameObject;
            if (go == null)
                return;

            _fireworks = go.GetComponent<ParticleSystem>();
            _fireworks.gameObject.name = FIREWORKS_PREFAB;

            // For example, a duration of 5 ends the display 12 sim seconds after the start.
            _endtime = Game.ctx.clock.elapsedSimSeconds + _fireworks.duration+7f;
        }

        public void StopFireworks()
        {
            if (_fireworks == null)
                return;

            UnityEngine.Object.Destroy( _fireworks.gameObject );
            _fireworks = null;
            _endtime = 0f;
        }
    }

}
