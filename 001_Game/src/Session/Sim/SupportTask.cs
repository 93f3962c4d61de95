/*
 * Describes one support task assigned to a worker, along with helpers that classify task types and
 * count tasks per type for each day. SupportTask is a pooled object, and the integer value of its
 * type decides its category through the range constants. SupportTaskHistory keeps one count list
 * per status, indexed by that integer value. SupportTaskPersistedData holds a today and a
 * yesterday history, which SwapAndReset rotates.
 */
using Game.Util;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Session.Sim {
    public class SupportTask : MideTra.Utils.IObjectPoolElement {

		/// <summary>
		/// These are inclusive ranges of task type values. 1 to 19 are building tasks, and 20 to 59
		/// are service tasks, split into 20 to 39 and 40 to 59. For example, a value of 25 is a
		/// service task in the first band, while 0 or 60 falls in no category.
		/// </summary>
		public const int MIN_SUPPORT_CATEGORY = 1;
		public const int MAX_SUPPORT_CATEGORY = 19;
		public const int MIN_SERVICE_CATEGORY = 20;
		public const int MIN_SERVICE_BIZ = 20;
		public const int MAX_SERVICE_BIZ = 39;
		public const int MIN_SERVICE_RES = 40;
		public const int MAX_SERVICE_RES = 59;
		public const int MAX_SERVICE_CATEGORY = 59;

		public SupportTaskType type;
		public int targetid;
		public int workerid; // worker who is assigned this task
		public float durationsec; // amount of time this helper will spend servicing the targetid's need, in seconds.

		/// <summary>
		/// Clears every field, so a reused instance keeps no target, worker or duration from its
		/// previous use.
		/// </summary>
		public void Reset() {
            type = SupportTaskType.None;
            targetid = 0;
			workerid = 0;
			durationsec = 0;
		}

		static public bool IsTaskTypeBuilding(SupportTaskType type) {
			return (int)type >= MIN_SUPPORT_CATEGORY && (int)type <= MAX_SUPPORT_CATEGORY;
		}

		static public bool IsTaskTypeService(SupportTaskType type) {
			return (int)type >= MIN_SERVICE_CATEGORY && (int)type <= MAX_SERVICE_CATEGORY;
		}

		public bool isCategoryBuilding { get { return IsTaskTypeBuilding(type); } }
		public bool isCategoryService { get { return IsTaskTypeService(type); } }
	}
	public class SupportTaskTypeEqualityComparer : IEqualityComparer<SupportTaskType> {
		public bool Equals(SupportTaskType x, SupportTaskType y) {
			return x == y;
		}

		public int GetHashCode(SupportTaskType obj) {
			// since this is a small enum counting from zero, 
			// we can simply return this as the int value
			return (int)obj;
		}
	}


	public class SupportTaskHistory {
        public enum TaskStatus {
            Added,
            Completed,
            TimedOut,
            Expired
        }

        public List<int> added = new List<int>();
        public List<int> completed = new List<int>();
        public List<int> timedout = new List<int>();
        public List<int> expired = new List<int>();

        /// <summary>
        /// An unknown status logs a warning and falls back to the added list, so its counts mix
        /// with the added counts.
        /// </summary>
        private List<int> GetHistory(TaskStatus status) {
            switch (status) {
                case TaskStatus.Added:
                    return added;
                case TaskStatus.Completed:
                    return completed;
                case TaskStatus.TimedOut:
                    return timedout;
                case TaskStatus.Expired:
                    return expired;
                default:
                    Logger.Warning("Unknown task status " + status);
                    return added;
            }
        }

        /// <summary>
        /// The list index is the task type's integer value, so each list works as a count array per
        /// type. The Autofill helpers let a type beyond the list's current length be read or
        /// written, and reading one gives 0.
        /// </summary>
        public void IncrementCount(TaskStatus status, SupportTaskType type) {
            ListUtil.AddWithAutofill(GetHistory(status), (int)type, 1);
        }

        public int GetCount(TaskStatus status, SupportTaskType type) {
            return ListUtil.GetWithAutofill(GetHistory(status), (int)type, 0);
        }

        /// <summary>
        /// Sets that type's count to zero but keeps its slot in the list.
        /// </summary>
        public void ClearCount(TaskStatus status, SupportTaskType type) {
            ListUtil.SetWithAutofill(GetHistory(status), (int)type, 0, 0);
        }

        public int GetCountForAllTaskTypes(TaskStatus status) {
            List<int> history = GetHistory(status);
			return ListUtil.Sum(history);
        }
    }


    public class SupportTaskPersistedData {
        public bool autorenovate = false;

        public SupportTaskHistory today = new SupportTaskHistory();
        public SupportTaskHistory yesterday = new SupportTaskHistory();

        /// <summary>
        /// The old yesterday object is reused as today and its four lists are cleared. The previous
        /// yesterday's counts are dropped, and any reference still held to that object sees them
        /// vanish.
        /// </summary>
        public void SwapAndReset() {
            SupportTaskHistory t = yesterday;
            yesterday = today;
            today = t;

            today.added.Clear();
            today.completed.Clear();
            today.timedout.Clear();
            today.expired.Clear();
        }
    }

}
