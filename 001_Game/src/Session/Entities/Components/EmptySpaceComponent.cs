/*
 * Adds a move-in notif to an empty space once it is placed. The move-in layout is shown and
 * polling runs fast from the moment the entity is added. The first tick after placement reports it
 * inserted adds the notif for the space type, drops the layout and slows polling.
 */
using System.Collections.Generic;
using Game.Session.Assets;
using Game.Session.Entities.Config;
using Game.Util;

namespace Game.Session.Entities.Components
{
	public class EmptySpaceComponent : ThrottledComponent
	{
		/// <summary>
		/// Maps each space type to its move-in notif. Types not listed here get NotifType.None
		/// through FindOrDefault.
		/// </summary>
		static Dictionary<EmptySpaceType, NotifType> NOTIFS = new Dictionary<EmptySpaceType, NotifType>(new EmptySpaceComparer()) {
			{ EmptySpaceType.Office, NotifType.MoveInOffice },
			{ EmptySpaceType.Restaurant, NotifType.MoveInRestaurant },
			{ EmptySpaceType.Retail, NotifType.MoveInRetail },
			{ EmptySpaceType.Residential, NotifType.MoveInApartment }
		};

		public EmptySpaceConfig config { get { return _baseConfig as EmptySpaceConfig; } }

		bool _addedNotif;

		public override void OnAfterEntityAdded(bool loaded) {
			base.OnAfterEntityAdded(loaded);
			this._entity.components.sprite.ActivateLayout(LayoutType.Movein);
			this._minUpdateDeltaSeconds = 0.1f; // fast!
		}

		protected override void UpdateThrottled(float dt) {
			// This work happens at most once, because _addedNotif short-circuits every later tick.
			if (_addedNotif || !entity.data.placement.inserted) {
				return;
			}
			NotifType notif = DictionaryUtil.FindOrDefault(NOTIFS, config.type, NotifType.None);
			this._entity.components.notif.Add(notif);
			this._entity.components.sprite.DeactivateLayout(LayoutType.Movein);
			this._minUpdateDeltaSeconds = 1.0f; // back to slow now.
			this._addedNotif = true;
		}
	}
}
