/*
 * Holds a text string, which Clone copies, and on start reads the schedule's debug flag, then
 * stops with success straight away whatever that flag is.
 */
namespace Game.AI.Actions
{
    public class ActionDebugText : GameAction
    {
        public string text;

        public ActionDebugText() : this(string.Empty) {}

        public ActionDebugText(string text)
        {
            this.text = text;
        }

        public override GameAction Clone()
        {
            ActionDebugText a = new ActionDebugText();
            a.text = this.text;
            return a;
        }

        internal override void OnStarted()
        {
            base.OnStarted();
            if (Game.ctx.schedule.debug)
            {
            }
            Stop(true);
        }
    }
}
