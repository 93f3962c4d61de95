/*
 * Runs an action on the next frame or after a delay by starting coroutines on Game.instance. The
 * action runs only if that object's coroutines are still running when the wait ends.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Game.Util
{
    /// <summary>
    /// Things like "run this function next frame", "run this function after 2 seconds"
    /// </summary>
    public class TimerUtil
    {
        static IEnumerator RunNextFrameHelper(Action action)
        {
            // Yielding any value Unity does not recognize, such as 0, pauses until the next frame.
            yield return 0;
            action();
        }

        static IEnumerator RunAfterTimeHelper(Action action, float seconds)
        {
            // WaitForSeconds counts scaled game time, so changing Time.timeScale changes the
            // delay.
            yield return new WaitForSeconds(seconds);
            action();
        }

        public static void RunNextFrame(Action action)
        {
            Game.instance.StartCoroutine(RunNextFrameHelper(action));
        }

        public static void RunAfterTime(Action action, float seconds)
        {
            Game.instance.StartCoroutine(RunAfterTimeHelper(action, seconds));
        }
    }
}
