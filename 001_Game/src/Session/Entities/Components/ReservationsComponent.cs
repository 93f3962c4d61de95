/*
 * Tracks which peep holds each of up to eight anchor slots of a residence or service layout, with
 * each claim expiring after a number of calendar hours of sim time. A peep claims through
 * TryClaimAnchor, which walks the active layout's anchor list from a random start and takes the
 * first matching slot that is free, already its own, or expired. FindClaimedAnchorOrNull maps a
 * live claim back to its anchor definition, and UnclaimAnchor clears it. Slot indices in the
 * reservation array line up with indices into the anchor list.
 */
using System;
using Game.Services;
using Game.Session.Entities.Config;
using Game.Session.Entities.Data;
using Game.Services.Settings;
using Game.Components;
using Game.Session.Sim;
using MideTra.Math;

namespace Game.Session.Entities.Components {
	/// <summary>
	/// 	Do not let NPC-control code access this component.  
	/// 	The reason being the system must be able to control when someone can claim this.
	/// </summary>
	public class ReservationsComponent : BaseComponent {
		public struct AnchorReservation {
			public int peepid;
			public float expiration;
			
			/// <summary>
			/// A slot whose peepid equals this value is treated as free.
			/// </summary>
			public static AnchorReservation EMPTY = Make(0, 0);

			public static AnchorReservation Make(int peepid, float expiration) {
				return new AnchorReservation {
					peepid = peepid,
					expiration = expiration,
				};
			}
		}

		public ReservationsComponent() {
		}

		public const int MAX_RESERVATIONS = 8;

		public ReservationsConfig config { get { return _baseConfig as ReservationsConfig; } }

		AnchorReservation[] _reservations = new AnchorReservation[MAX_RESERVATIONS];

		private bool TryClaimAnchor(int anchoridx, int peepid, float hours, float now) {
			AnchorReservation reservation = _reservations[anchoridx];
			// A slot the same peep already holds counts as free, so claiming it again just renews
			// its expiration.
			bool reserved = reservation.peepid != AnchorReservation.EMPTY.peepid && reservation.peepid != peepid;
			if (reserved && now >= reservation.expiration) {
				_reservations[anchoridx] = AnchorReservation.EMPTY;
				reserved = false;
			}
			if (reserved) {
				return false;
			}
			// Expiration is in sim seconds: 2 hours claimed at now = 100 gives 100 + 2 ×
			// SIM_SECONDS_PER_CALENDAR_HOUR.
			float expiration = now + (hours * GameClock.SIM_SECONDS_PER_CALENDAR_HOUR);
			_reservations[anchoridx] = AnchorReservation.Make(peepid, expiration);
			return true;
		}
		
		private int FindAnchorIndexIfClaimedAndNotExpired(int peepid, float now) {
			for (int i = 0, count = _reservations.Length; i < count; ++i) {
				if (_reservations[i].peepid == peepid && now < _reservations[i].expiration) {
					return i;
				}
			}
			return -1;
		}

		public AnchorReservedDef? FindClaimedAnchorOrNull(Entity peep) {
			int anchoridx = FindAnchorIndexIfClaimedAndNotExpired(peep.id, Game.ctx.clock.elapsedSimSeconds);
			if (anchoridx < 0) {
				return null;
			}
			System.Collections.Generic.List<AnchorReservedDef> ancs = FindAnchorListOrNull();
			if (ancs == null || anchoridx >= ancs.Count) {
				return null;
			}
			return ancs[anchoridx];
		}

		private System.Collections.Generic.List<AnchorReservedDef> FindAnchorListOrNull() {
			LayoutDefinition layout = LayoutUtils.FindUnitActiveLayout(_entity);
			if (layout == null) {
				return null;
			}
			
			System.Collections.Generic.List<AnchorReservedDef> ancs = null;

			// Get anchor definition list
			if (_entity.config.residence != null) {
				ancs = layout.residentanchors;
			}
			if (_entity.config.service != null) {
				ancs = layout.patronanchors;
			}
			
			if (ancs == null || ancs.Count == 0) {
				return null;
			}

			// Layouts with more anchors than reservation slots yield no list, so every anchor
			// index used stays inside the array.
			if (ancs.Count > MAX_RESERVATIONS) {
				return null;
			}
			return ancs;
		}

		public bool TryClaimAnchor(Entity peep, float hours, bool sleep) {
			System.Collections.Generic.List<AnchorReservedDef> ancs = FindAnchorListOrNull();
			if (ancs == null) {
				return false;
			}

			float now = Game.ctx.clock.elapsedSimSeconds;
			int peepid = peep.id;
			bool nonchild = !peep.config.peep.child;
			// Starting at a random index and wrapping with modulo spreads peeps across anchors:
			// with 4 anchors and start 2 the order tried is 2, 3, 0, 1.
			int start = peep.data.ident.rng.Generate(0, ancs.Count);
			for (int i = start, count = start + ancs.Count; i < count; ++i) {
				int anchoridx = i % ancs.Count;
				AnchorReservedDef anc = ancs[anchoridx];
				if (anc.sleep != sleep) {
					continue;
				}
				bool illegal =
					(anc.adultonly && !nonchild) ||
					(anc.childonly && nonchild);
				if (illegal) {
					continue;
				}
				if (TryClaimAnchor(anchoridx, peepid, hours, now)) {
					return true;
				}
			}

			return false;
		}

		public void UnclaimAnchor(Entity peep) {
			for (int i = 0, count = _reservations.Length; i < count; ++i) {
				if (_reservations[i].peepid == peep.id) {
					_reservations[i] = AnchorReservation.EMPTY;
				}
			}
		}
	}
}
