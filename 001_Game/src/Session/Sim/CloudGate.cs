/*
 * Keeps a fixed pool of cloud sprites drifting rightward across the backdrop when the camera is at
 * highest quality. Initialize scatters each definition's max clouds across the bounds. Each Update
 * moves every cloud by its velocity times the sim time since the previous Update, and sends any
 * cloud past the right edge back left of the bounds with a new animation. The game-start events
 * reset the timestamp so the first step excludes loading time. Colorize stores a tint and applies
 * it to all clouds, and Release unhooks the listeners and destroys every cloud.
 */
using Game.Components;
using Game.Entities.Config;
using Game.Services;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Session.Entities;
using MideTra.Math;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Session.Sim
{

    /**
     * Cloud Gate manager.
     * Spawns and moves clouds across the scene, and colors them.
     */
    public class CloudGate
    {
        /// <summary>
        /// One cloud size: max is how many spawn at start, velocity is world units per sim second,
        /// height is the y range, and distance is how far left of the bounds a recycled cloud
        /// restarts.
        /// </summary>
        private class CloudInfo
        {
            public string template;
            public List<Entity> clouds = new List<Entity>();
            public int max;
            public float velocity;
            public RandomRangeF height;
            public RandomRangeF distance;
        }

        private bool _active = false;
        private Rect _bounds;
        private GameObject _cloudContainer;
        private IRandom _rng;

        /// <summary>
        /// Sim time of the previous Update and the gap it produced; UpdateCloud reads
        /// _lastUpdateDt, so it is set before the clouds are iterated.
        /// </summary>
        private float _lastUpdateTime = 0;
        private float _lastUpdateDt = 0;
        private Color _lastColor;

        // define our cloud defs
        private List<CloudInfo> _defs = new List<CloudInfo>() {
                        new CloudInfo() { template = "backdrop-cloud-large", max = 4, velocity = 2, height = new RandomRangeF(2000, 4000), distance = new RandomRangeF(1000, 2000) },
                        new CloudInfo() { template = "backdrop-cloud-medium", max = 4, velocity = 3, height = new RandomRangeF(1500, 3000), distance = new RandomRangeF(1000, 2000) },
                        new CloudInfo() { template = "backdrop-cloud-small", max = 5, velocity = 5, height = new RandomRangeF(1200, 2500), distance = new RandomRangeF(1000, 2000) },
                    };

        public CloudGate()
        {
        }

        public void Initialize()
        {
            // Clouds exist only at highest quality; otherwise none are generated, Update returns
            // at once, and Colorize walks empty lists.
            _active = Game.serv.camera.IsQualityHighest;
            _bounds = global::Game.Session.Board.BoardManager.GenerateBackdropBounds();
            _rng = new Xorshift();
            // Seeded from the current time, so cloud placement varies between runs, unlike the
            // scenario-seeded city layout.
            RandomExtensions.Init(_rng, System.DateTime.Now);

            _cloudContainer = new GameObject();
            _cloudContainer.name = "clouds";

            if (_active)
            {
                _defs.ForEach(GenerateInitialClouds);
            }

            // Wait for game to load to start the rolling cloud effect.  This allows
            // us to figure out sim time properly.
            Game.ctx.events.AddListener(Systems.Events.GameEventType.GameStartedFinishedLoading, OnGameReady);
            Game.ctx.events.AddListener(Systems.Events.GameEventType.GameStartedWithoutLoading, OnGameReady);
        }

        public void Release()
        {
            Game.ctx.events.RemoveListener(Systems.Events.GameEventType.GameStartedFinishedLoading, OnGameReady);
            Game.ctx.events.RemoveListener(Systems.Events.GameEventType.GameStartedWithoutLoading, OnGameReady);

            // Clouds are destroyed with the shutdown flag set to true, before their container is
            // destroyed.
            _defs.ForEach(RemoveAllCloudsOnShutdown);

            UnityEngine.Object.Destroy(_cloudContainer);
            _cloudContainer = null;
        }

        private void OnGameReady(Systems.Events.GameEvent gev)
        {
            // Sets the baseline so the next Update's delta counts only sim time from this point
            // on.
            _lastUpdateTime = Game.ctx.clock.elapsedSimSeconds;
        }

        /**
         * Process all clouds, one definition after another.
         */
        private void ForEachCloud(System.Action<CloudInfo, Entity> fn)
        {
            for ( int i = 0, iend = _defs.Count; i < iend; ++i)
            {
                var def = _defs[i];
                for (int j = 0, jend = def.clouds.Count; j < jend; ++j)
                {
                    fn(def, def.clouds[j]);
                }
            }
        }

        internal void Update()
        {
            if (!_active)
                return;

            _lastUpdateDt = Game.ctx.clock.elapsedSimSeconds - _lastUpdateTime;
            _lastUpdateTime = Game.ctx.clock.elapsedSimSeconds;

            ForEachCloud(UpdateCloud);
        }

        internal void Colorize(Color c)
        {
            _lastColor = c;
            ForEachCloud(UpdateCloudColor);
        }

        private void UpdateCloudColor(CloudInfo def, Entity cloud)
        {
            cloud.components.sprite.SetColor(_lastColor);
        }

        private AnimationEntry AnimPicker(List<AnimationEntry> list)
        {
            return _rng.PickElement(list);
        }


        private void UpdateCloud(CloudInfo def, Entity cloud)
        {
            var pos = cloud.components.sprite.GetAnimationPosition();
            // With velocity 3 and a gap of 0.5 sim seconds, a cloud moves 1.5 units right.
            pos.x += def.velocity * _lastUpdateDt;
            // Clouds are recycled rather than destroyed: one past xMax jumps to xMin minus 1000 to
            // 2000 units and gets a random animation, so Update never changes the count per
            // definition.
            if (pos.x > _bounds.xMax)
            {
                pos.x = _bounds.xMin - _rng.Generate(def.distance);
                cloud.components.sprite.SetAnimation(SpriteComponent.DEFAULT_ANIMATION, true, AnimPicker);
            }
            cloud.components.sprite.MoveAnimation(pos);
        }

        private void GenerateInitialClouds(CloudInfo def)
        {
           for (int i = 0; i < def.max; ++i)
            {
                GenerateCloud(def, true);
            }
        }

        private Entity GenerateCloud(CloudInfo def, bool anywhere)
        {
            float y = _rng.Generate(def.height);
            // With anywhere set, x falls between 1000 units left of the bounds and xMax, spreading
            // the initial clouds; otherwise the cloud starts left of the bounds by a def.distance
            // amount.
            float x = (anywhere ? _rng.Generate(_bounds.xMin - 1000, _bounds.xMax) : (_bounds.xMin - _rng.Generate(def.distance)));
            Entity ent = Game.ctx.entityman.CreateByName(def.template);
            ent.components.sprite.MoveAnimation(new WorldPos(x, y));
            ent.go.transform.SetParent(_cloudContainer.transform, true);
            def.clouds.Add(ent);
            return ent;
        }

        private void RemoveAllCloudsOnShutdown( CloudInfo def )
        {
            // Always removes index 0; RemoveCloud shrinks the list, so the loop ends when it is
            // empty.
            while (def.clouds.Count > 0)
            {
                RemoveCloud(def, def.clouds[0], true);
            }
        }

        private void RemoveCloud(CloudInfo def, Entity cloud, bool shutdown)
        {
            def.clouds.Remove(cloud);
            Game.ctx.entityman.DestroyEntity(cloud, shutdown);
        }
    }
}
