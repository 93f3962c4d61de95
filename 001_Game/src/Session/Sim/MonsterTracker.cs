using Game.Components;
using Game.Session.Entities;
using Game.Session.Assets;
using Game.Session.Board;
using Game.Util;
using MideTra.Math;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Session.Sim
{

    /**
     * Creates and tracks the monster that appears after 10 minutes of inactivity.
     * The montsre can be either idling, walking, escaping, or destroyed.
     */
    public class MonsterTracker
    {
        const float DELAY_SECONDS = 600;   // 10 minutes
        const string TEMPLATE = "backdrop-monster";

        private enum State { NotSeen, Walking, Escaping, Done }
        /// <summary>
        /// The state is static, so it is shared by all instances and survives Release. Once Done,
        /// the monster cannot appear again in the same process.
        /// </summary>
        static private State _state = State.NotSeen;

        private Entity _monster;
        private Rect _bounds;

        public bool CanStart { get { return _state == State.NotSeen;  } }

        public void Initialize()
        {
            // This is driven by real ticks, not sim ticks, so the idle check still runs while the
            // sim is paused.
            Game.ctx.clock.onRealTick.Add(OnRealTick);
            _bounds = global::Game.Session.Board.BoardManager.GenerateBackdropBounds();
        }

        public void Release()
        {
            Destroy();
            Game.ctx.clock.onRealTick.Remove(OnRealTick);
        }

        private void OnRealTick()
        {
            // check to see if we've been idle for 10 minutes; if so, and we haven't been seen yet,
            // then we need to start walking.
            bool hasBeenIdle = (Game.serv.input.secondsSinceLastInput >= DELAY_SECONDS);
            if (_state == State.NotSeen)
            {
                if (hasBeenIdle)
                {
                    Start();
                }
            }

            // if we are walking and the player does something to see us, we need to disappear.
            if (_state == State.Walking && ! hasBeenIdle)
            {
                Escape();
            }
        }

        public void Start()
        {
            if (_state != State.NotSeen)
            {
                return;
            }

            _state = State.Walking;
            _monster = Game.ctx.entityman.CreateByName(TEMPLATE);
            _monster.components.sprite.SetScale(3, 3);
            // The monster starts 1000 units left of the bounds and walks right.
            _monster.components.sprite.MoveAnimation(new WorldPos(_bounds.xMin - 1000, 0));
        }

        public void Escape()
        {
            if (_state != State.Walking)
            {
                return;
            }

            _state = State.Escaping;

            // One second for the layout change to settle, then a half-second tween; Destroy is
            // scheduled for after both.
            var delay = 1f;
            var escapeTime = 0.5f;

            // Get out of the walking animation for time calculations
            global::Game.Util.TimerUtil.RunNextFrame(() => {
                if (_monster != null)
                    _monster.components.sprite.ActivateLayout(LayoutType.Closed);
            });

            // when we resume control of the character, move off screen.
            global::Game.Util.TimerUtil.RunAfterTime(() =>
            {
                if (_monster == null)
                {
                    return;
                }
                // The monster flees to whichever side is nearer: right if it is past x = 0,
                // otherwise off the left.
                float target = _monster.components.sprite.GetAnimationPosition().x > 0 ? _bounds.xMax : _bounds.xMin - 1000;
                LeanTween.moveX(_monster.go, target, escapeTime).setEase(LeanTweenType.easeInSine);
            }, delay);

            // when the move is done, destroy the character.
            global::Game.Util.TimerUtil.RunAfterTime(Destroy, delay + escapeTime);
        }

        public void Destroy()
        {
            if (_monster != null)
            {
                // Done is only set when a monster exists. Calling Destroy with no monster leaves
                // the state unchanged.
                _state = State.Done;
                Game.ctx.entityman.DestroyEntity(_monster, true);
                _monster = null;
            }
        }

        internal void Update()
        {
            if (_monster == null || _state != State.Walking)
            {
                return;
            }

            var speedPerSecond = 50;
            // This uses Unity frame time, not sim time, so the walk speed ignores the game's clock
            // speed. The bounce height uses sim time.
            var dt = Time.deltaTime;
            if (dt > 0)
            {
                // walk to left-right, bounce according to time
                var totalOffset = speedPerSecond * dt;
                var pos = _monster.components.sprite.GetAnimationPosition();
                pos.x += totalOffset;
                // The bounce is the absolute value of a sine wave, so y stays between 0 and 30
                // units above the ground.
                pos.y = Mathf.Abs(Mathf.Sin(Game.ctx.clock.elapsedSimSeconds / 2)) * 30;
                _monster.components.sprite.MoveAnimation(pos);

                if (pos.x > _bounds.xMax)
                {
                    Destroy();
                }
            }
        }

        internal void Colorize(Color c)
        {
            if (_monster!=null)
                _monster.components.sprite.SetColor(c);
        }
    }
}
