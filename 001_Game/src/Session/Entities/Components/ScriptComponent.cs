/*
 * Runs an entity's game scripts through a queue that is created along with the component and
 * released before it is destroyed. Scripts are added to the queue, stepped on each Update, and can
 * all be aborted at once. When a script stops without success and an action is the stop context, a
 * failure script named by the queue context's onfail is built for the same task and queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.AI;
using Game.Session.Board;
using Game.Session.Entities.Config;
using Game.Session.Sim;

namespace Game.Session.Entities.Components {
	///
	/// Note that this component gets its script actions from ScriptComponentFactory.cs
	/// ie this object just performs the script queue, the Factory compiles the actions that the queue then executes.
	///
	public class ScriptComponent : BaseComponent {

		public GameScriptQueue queue;

		public ScriptComponent() {
		}

		public ScriptConfig config { get { return _baseConfig as ScriptConfig; } }

		public override void OnAfterCreated(Entity entity, BaseConfig config) {
			base.OnAfterCreated(entity, config);
			queue = new GameScriptQueue();
			queue.Initialize(entity);
			queue.OnScriptStopped.Add(OnFailure);
		}
	
		public override void OnBeforeDestroyed() {
			// The stop handler is detached before the queue is released and dropped, so no stop
			// raised during release reaches OnFailure.
			queue.OnScriptStopped.Remove(OnFailure);
			queue.Release();
			queue = null;
			base.OnBeforeDestroyed();
		}
	
		private void OnFailure(GameScript script, bool success, object context) {
			if (success) {
				return;
			}
			GameAction action = context as GameAction;
			if (action == null) {
				return;
			}
			string onfail = queue.context.onfail;
			if (onfail == null) {
				return;
			}
			GameScript failscript = ScheduleManager.MakeScriptInstance(onfail, script.task, 0);
			if (failscript == null) {
				Logger.Error("Failed to create failure handler named " + onfail + " for script " + script.Name);
				return;
			}
			AddScript(failscript);
		}

		public bool IsScriptRunning { get { return !queue.IsEmpty; } }

		public void AddScript(GameScript script) {
			queue.Run(script);
		}
		
		public void AddScript(List<MideTra.AI.Action> actions) {
			AddScript(new GameScript(actions));
		}
		
		public void Abort(bool success) {
			queue.StopAllScripts(success, null);
		}

		void Update() {
			queue.OnUpdate();
		}

	}
}
