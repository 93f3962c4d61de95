/*
 * Tracks how much capacity each utility range type has, how much units need, and how much they
 * have claimed. RecomputeAvailable zeroes the totals and sums what built closets provide, then
 * calls RecomputeNeededAndClaimed. That method gathers units that declare needed utilities and
 * sorts them by absolute grid height. Each unit then claims from the free capacity in that order,
 * so units nearer ground level are served first when capacity runs short. Initialize must run
 * before any lookup, because it creates alldata.
 */
using Game.Session.Board;
using Game.Session.Entities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Session.Sim {
	[System.Diagnostics.DebuggerDisplayAttribute("Utility: {type} => {value}")]
	public struct UtilityValuePair : IEquatable<UtilityValuePair> {
		public RangeType type;
		public float value;

		public bool Equals(UtilityValuePair other) {
			return other.type == this.type && other.value == this.value;
		}

		public override bool Equals(object obj) {
			if (obj == null) return false;
			if (!(obj is UtilityValuePair)) return false;
			return Equals((UtilityValuePair)obj);
		}

		public override int GetHashCode() {
			// The type is shifted left four bits and XORed with the value truncated to int. Values
			// that differ only in their fraction therefore share a hash, while Equals still
			// compares the exact floats.
			return (int)type << 4 ^ (int)value;
		}
	}

	public static class UtilityValuePairExtensionMethods {
		public static int IndexOfUtilityValuePair(this List<UtilityValuePair> list, RangeType type) {
			for (int i = 0, c = list.Count; i < c; i++) {
				if (list[i].type == type) {
					return i;
				}
			}
			// Returns -1 when no entry has the type, which includes an empty list.
			return -1;
		}
	}

	public class InfraStats {
		public Dictionary<RangeType, Data> alldata;

		public InfraStats() {

		}

		/// <summary>
		/// Static and shared across instances. RecomputeNeededAndClaimed reuses it and clears it
		/// after each pass, so no entities stay referenced between passes.
		/// </summary>
		static List<Entity> tmp_entities = new List<Entity>(1024);

		public void Initialize() {
			// Only types in ALL_PIPE_TYPES get an entry, so indexing alldata with any other type
			// throws KeyNotFoundException.
			alldata = new Dictionary<RangeType, Data>(new RangeTypeComparer());
			foreach (var type in InfrastructureManager.ALL_PIPE_TYPES) {
				alldata.Add(type, new Data(type));
			}
		}

		public void Release() {
			alldata.Clear();
			alldata = null;
		}

		public class Data {
			public RangeType type;
			public float available;
			public float needed;
			public float claimed;

			public Data(RangeType type) {
				this.type = type;
				Reset();
			}

			public void Reset() {
				available = needed = claimed = 0;
			}
		}

		public int GetAvailable(RangeType type) {
			// The cast truncates toward zero, so 2.9 available reads as 2.
			return (int)alldata[type].available;
		}

		public int GetNeeded(RangeType type) {
			return (int)alldata[type].needed;
		}

		public int GetClaimed(RangeType type) {
			return (int)alldata[type].claimed;
		}


		/// <summary>
		/// Loop through each closet, then add its values to a store from RangeType => float.
		/// </summary>
		public void RecomputeAvailable() {
			foreach (var data in alldata.Values) {
				data.available = 0;
			}
			foreach (var entity in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values) {
				if (entity.config.closet != null) {
					if (entity.config.closet.provides != null) {
						// Closets that still need to be built provide nothing.
						if (!entity.components.placement.NeedsToBeBuilt()) {
							foreach (var provided in entity.config.closet.provides) {
								float provides_value = provided.provides.Evaluate();
								alldata[provided.type].available += provides_value;
							}
						}
					}
				}
			}
			RecomputeNeededAndClaimed();
		}

		public void RecomputeNeededAndClaimed() {
			tmp_entities = FindUnitsSortedByDistanceFromGround(tmp_entities);
			RecomputeNeededAndClaimed(tmp_entities);
			tmp_entities.Clear();
		}

		private void RecomputeNeededAndClaimed(List<Entity> list) {
			// RESET state from last time.
			foreach (var data in alldata.Values) {
				data.needed = 0;
				data.claimed = 0;
			}
			// Go through FROM THE GROUND UP to compute needed.
			foreach (var entity in list) {
				// Claims are reset first, so the check in TryClaimUnclaimedUtilities sees zero and
				// every unit gets a fresh attempt on each pass.
				entity.components.unit.ResetClaimedUtilities();
				TryClaimUnclaimedUtilities(entity);
			}
		}

		public void TryClaimUnclaimedUtilities(Entity entity) {
			foreach (UtilityValuePair utility in entity.config.unit.needutilities) {
				float claimed_utility = entity.components.unit.GetUtilityClaimed(utility.type);
				// Types already claimed are skipped, so a repeat call only tries to fill needs
				// that are still unmet.
				if (claimed_utility == 0) {
					float claimed_amount = TryClaimUtility(entity, utility);
					entity.components.unit.SetUtilityClaimed(utility.type, claimed_amount);
				}
			}
		}

		private float TryClaimUtility(Entity entity, UtilityValuePair entry) {
			Data data = alldata[entry.type];
			float need = entry.value;
			// The need counts toward the needed total even when the claim fails, so needed can
			// exceed claimed.
			data.needed += need;
			if (entity.components.placement.NeedsToBeBuilt()) {
				return 0;
			}
			if (!entity.components.unit.IsConnectedToUtilities(entry.type)) {
				return 0;
			}
			float free = data.available - data.claimed;
			// Claims are all-or-nothing. For example, with available 10, claimed 7 and need 4,
			// free is 3, which is less than 4, so the method returns 0 and claims nothing.
			if (free >= need) {
				data.claimed += need;
				return need;
			}

			return 0;
		}

		/// <summary>
		/// Finds all units and sorts them by distance from the ground.
		/// </summary>
		/// <returns>The sorted units.</returns>
		private List<Entity> FindUnitsSortedByDistanceFromGround(List<Entity> list) {
			list.Clear();
			foreach (var entity in Game.ctx.entityman.GetCachedUnitEntitiesUnsafe().Values) {
				if (entity.config.unit.needutilities != null) {
					list.Add(entity);
				}
			}
			list.Sort(DistanceFromGroundComparison);
			return list;
		}

		int DistanceFromGroundComparison(Entity a, Entity b) {
			// y: <0, 0, or >0
			int fromGround_a = a.data.placement.gridpos.y;
			int fromGround_b = b.data.placement.gridpos.y;
			// For example, y=-2 and y=1 compare as 2 against 1, so the unit at 1 sorts first.
			// Positions above and below ground are ranked alike.
			return Math.Abs(fromGround_a) - Math.Abs(fromGround_b);
		}


	}
}
