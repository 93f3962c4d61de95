/*
 * With a set probability, makes the agent react to grime on a unit. The unit is given by id or
 * found at the agent's grid cell. If its grime is above the threshold, a TooMuchGrime thought is
 * added, and the action always stops with success.
 */
using Game.Components;
using Game.Session.Entities;
using Game.Session.Entities.Data;
using Game.Session.Board;
using MideTra.Math;

namespace Game.AI.Actions
{
    public class ActionReactToGrime : GameAction
    {
        /// <summary>
        /// The threshold comparison is strict, so grime equal to it gives no thought.
        /// </summary>
        public float grimethreshold;
        public int unitid = 0;
        /// <summary>
        /// A probability of 1.0 always reacts, since the rolled value is compared with &lt;.
        /// </summary>
        public float probability = 1.0f;
        /// <summary>
        /// Scales grime into the thought's valence; the default of -1 turns more grime into a more
        /// negative thought.
        /// </summary>
        public float multiplier = -1.0f;

        public ActionReactToGrime() {}

        public override GameAction Clone()
        {
            ActionReactToGrime c = new ActionReactToGrime();
            c.grimethreshold = this.grimethreshold;
            c.probability = this.probability;
            c.unitid = this.unitid;
            c.multiplier = this.multiplier;
            return c;
        }

        internal override void OnStarted()
        {
            base.OnStarted();

            // Drawn from the agent's own rng, so each agent's rolls follow its own sequence.
            float r = this.agent.data.ident.rng.GenerateFloat();

            if (r < this.probability)
            {
                // A unit id of 0 means none was given, so the unit under the agent is used
                // instead.
                if (this.unitid != 0)
                {
                    Entity unitent = Game.ctx.entityman.Find(this.unitid);

                    if (unitent != null)
                    {
                        float grime = unitent.data.unit.grime;
                        if (grime > grimethreshold)
                        {
                            // Example: grime 0.8 with threshold 0.5 and multiplier -1 gives a
                            // valence of -0.8.
                            float taste = grime * multiplier;
                            ActionLogThought.AddThought(this.context.agent, PeepThought.TooMuchGrime, taste);
                        }
                    }
                }
                else
                {
                    // have to find unit from gridcell
                    GridPos gridpos = context.agent.data.placement.gridpos;
                    Entity ent = Game.ctx.board.grid.FindEntityOrNull(gridpos);

                    if (ent != null)
                    {
                        float grime = ent.data.unit.grime;
                        if (grime > grimethreshold)
                        {
                            float taste = grime * multiplier;
                            ActionLogThought.AddThought(this.context.agent, PeepThought.TooMuchGrime, taste);
                        }
                    }
                }
            }

            Stop(true);
        }
    }
}
