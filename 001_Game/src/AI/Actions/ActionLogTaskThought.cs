/*
 * Logs a thought for the agent, chosen from the running script's task name and whether the valence
 * is positive or negative. The valence itself is passed along as the thought's strength, and the
 * action then stops with success.
 */
using UnityEngine;
using Game.Session;
using Game.Session.Board;
using Game.Session.Entities;
using Game.Session.Entities.Components;
using Game.Session.Entities.Data;
using Game.Session.Entities.Config;
using Game.Session.Sim;

namespace Game.AI.Actions
{
    public class ActionLogTaskThought : GameAction
    {
        public float valence;

        public ActionLogTaskThought() {}

        public override GameAction Clone()
        {
            ActionLogTaskThought c = new ActionLogTaskThought();
            c.valence = this.valence;
            return c;
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            // Zero valence counts as positive.
            PeepThought t = FindThought((this.Script as GameScript).task, this.valence >= 0f);

            ActionLogThought.AddThought(this.context.agent, t, valence);
            Stop(true);
        }

        /// <summary>
        /// Maps five meal and drink tasks to an OK or Fail thought depending on positive.
        /// </summary>
        private PeepThought FindThought(string task, bool positive)
        {
            if (positive) {
                switch(task) {
                    case "go-get-coffee": return PeepThought.FindCoffeeOK;
                    case "go-get-breakfast": return PeepThought.FindBreakfastOK;
                    case "go-get-lunch": return PeepThought.FindLunchOK;
                    case "go-get-dinner": return PeepThought.FindDinnerOK;
                    case "go-get-drink": return PeepThought.FindBarOK;
                }
            } else {
                switch(task) {
                    case "go-get-coffee": return PeepThought.FindCoffeeFail;
                    case "go-get-breakfast": return PeepThought.FindBreakfastFail;
                    case "go-get-lunch": return PeepThought.FindLunchFail;
                    case "go-get-dinner": return PeepThought.FindDinnerFail;
                    case "go-get-drink": return PeepThought.FindBarFail;
                }
            }

            // Any other task name, in either branch, falls through to here and logs a warning. The
            // Noop thought returned is still passed to AddThought.
            Logger.Warning("Called action-log-task-thought from unexpected task " + task);
            return PeepThought.Noop;
        }
    }
}
