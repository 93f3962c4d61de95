/*
 * Maps notification types to sprites through a list set in the Unity inspector. FindSprite returns
 * the sprite of the first entry whose type matches, or null if none does.
 */
using Game.Session.Entities.Components;
using UnityEngine;
using System.Collections.Generic;

namespace Game.Session.Sim
{
	public class NotifSpriteMapping : MonoBehaviour
	{
		[System.Serializable]
		public struct NotifSpriteEntry
		{
			public NotifType type;
			public Sprite    sprite;
		}

		public List<NotifSpriteEntry> entries = new List<NotifSpriteEntry>();

		public Sprite FindSprite( NotifType type )
		{
			for ( int i = 0; i < entries.Count; i++ ) {
				var entry = entries[i];
				if ( entry.type == type ) {
					return entries[i].sprite;
				}
			}
			return null;
		}
	}
}
