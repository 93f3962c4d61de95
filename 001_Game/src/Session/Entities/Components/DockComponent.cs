/*
 * Tracks how many dock bays are claimed and shows the bay or shelf sprite piece that matches that
 * count; capacity comes from the config amount.
 */
using System;
using Game.Components;
using Game.Session.Entities.Config;
using UnityEngine;

namespace Game.Session.Entities.Components
{
	public class DockComponent : BaseComponent
	{
		public DockConfig config { get { return _baseConfig as DockConfig; } }

		public int baysClaimed {
			get;
			private set;
		}

		public int baysTotal {
			get { return config.amount; }
		}

		public override void OnAfterEntityAdded(bool loaded) {
			base.OnAfterEntityAdded(loaded);
		}

		public void OnConsumerUpdate(bool successful) {
			// nop
		}

		public void OnProviderUpdate(int claimed) {
			this.baysClaimed = claimed;
			int seen = 0;
			_entity.components.sprite.ForEachLayoutPiece((LayoutSubsprite sub) => {
				string anim = sub.state.anim.img;
				if (anim.StartsWith("support-dock-bay") || anim.StartsWith("support-dock-shelves")) {
					// Bay and shelf pieces share one running count, and only the piece at position
					// baysClaimed stays active. For example, with 2 claimed, the third matching
					// piece is shown and all others are hidden.
					sub.gameObject.SetActive(seen == baysClaimed);
					seen++;
				}
			});
		}
	}
}
