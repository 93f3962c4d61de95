/*
 * A tutorial action that, once started, queues a tutorial stop for the next frame and finishes
 * itself in the current one.
 */
using UnityEngine;
using Game.Util;

namespace Game.AI.Actions.Tutorial
{
    /// <summary>
    /// Stops the running tutorial on the next frame
    /// </summary>
    public class TutExit : GameAction
    {
        private static System.Action mp;
       
        public TutExit()
        {

        }

        public override GameAction Clone()
        {
            // The action holds no per-instance state, so a fresh instance serves as its copy.
            return new TutExit();
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            // The stop is deferred, so it runs only after this method has returned.
            TimerUtil.RunNextFrame(() =>
            {
                Game.serv.tutorial.StopTutorial(true);
            });

            // Finishes the action now, before the queued stop has run.
            Stop(true);
        }

    }
}
