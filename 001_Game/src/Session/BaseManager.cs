using MideTra.Serializer;
using System;
using System.Collections.Generic;

namespace Game.Session {
    /// <summary>
    /// Base class for session managers. A manager handles the lifecycle of initialization and
    /// deinitialization for a particular class of functionality. Managers are aware of each other
    /// and are expected to declare the manager types they depend upon, which allows some basic
    /// introspection into correctness of initialization and deinitialization code.
    /// </summary>
    public abstract class BaseManager {
		public abstract List<System.Type> GetManagerDependencies();
		public bool initialized { get; protected set; }

		public SessionContext ctx { get; protected set; }

		/// <summary>
		/// Initializes a submanager with its owner and returns it, so the result can be assigned in
		/// a single line.
		/// </summary>
		protected static T SubInit<M, T>(M manager, T submanager) where T : SubManager<M> {
			submanager.Initialize(manager);
			return submanager;
		}

		/// <summary>
		/// Returns the released submanager, so the owner's field still holds it after Release.
		/// </summary>
		protected static T SubRelease<M, T>(M manager, T submanager) where T : SubManager<M> {
			submanager.Release();
			return submanager;
		}

		/// <summary>
		/// The base call must run first in overrides, because it sets ctx and checks that every
		/// declared dependency on ctx is already initialized.
		/// </summary>
		public virtual void Initialize(SessionContext ctx) {
			initialized = true;
			this.ctx = ctx;

			// make sure everything this depends on exists and is initialized
			foreach (var managertype in GetManagerDependencies()) {
				var members = MideTra.Serializer.TypeUtils.GetMembersByType(managertype, ctx);
				foreach (var member in members) {
					var submanager = TypeUtils.GetValue(member, ctx) as BaseManager;
					if (submanager == null || submanager.initialized == false) {
						// Declaring a dependency that is initialized later in the order fails here
						// instead of failing on first use.
						throw new System.Exception("Dependency " + member + " not initialized in "+ this);
					}
				}
			}
		}

		public virtual void Release() {
			ctx = null;
			initialized = false;
		}

		public virtual void Update() { }
	}
}
