/*
 * Configures selection behaviour and maps it to SelectionComponent. The mode sets a selection
 * depth, and an equality comparer for SelectionMode sits beside it.
 */
using System;
using System.Collections.Generic;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config {

    public class SelectionModeEqualityComparer : IEqualityComparer<SelectionMode> {
        public bool Equals(SelectionMode x, SelectionMode y) { return x == y; }
        public int GetHashCode(SelectionMode obj) { return (int)obj; }
    }

    public class SelectionConfig : BaseConfig {
        public SelectionMode mode;
        public bool selectable = true;

        public SelectionConfig()
        {
        }

        public override System.Type GetComponentType()
        {
            return typeof(SelectionComponent);
        }

        /// <summary>
        /// Maps the mode to a depth: NPC gives 1, Floor gives 100, and any other mode gives 10.
        /// None is not expected here, so it logs a warning and returns 1000.
        /// </summary>
        public float FindSelectionDepth()
        {
            switch (mode) {
                case SelectionMode.NPC:
                    return 1f;
                 case SelectionMode.None:
                    Logger.Warning("Unexpected selection mode: none");
                    return 1000f;
                case SelectionMode.Floor:
                    return 100f;
                default:
                    return 10f;
            }
        }
    }
}
