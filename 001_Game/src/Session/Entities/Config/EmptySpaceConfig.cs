/*
 * Configures empty-space entities and maps them to EmptySpaceComponent. Its static helpers build
 * the localized text for a space type and for a template's area.
 */
using System;
using System.Collections.Generic;
using Game.Services;
using Game.Session.Entities.Components;

namespace Game.Session.Entities.Config {
    /// <summary>
    /// Compares EmptySpaceType values by enum equality and hashes them by their integer value.
    /// </summary>
    public class EmptySpaceComparer : IEqualityComparer<EmptySpaceType> {
        public bool Equals(EmptySpaceType lhs, EmptySpaceType rhs) {
            return lhs == rhs;
        }

        public int GetHashCode(EmptySpaceType type) {
            return (int)type;
        }
    }

    public class EmptySpaceConfig : BaseConfig
    {
        public EmptySpaceType type;

        public override System.Type GetComponentType()
        {
            return typeof(EmptySpaceComponent);
        }

        public static string GetSpaceTypeLocalized(EmptySpaceType type) {
            // The key is the enum name in lower case. For a value named Foo, the key is
            // "ui.emptyspace.type.foo". A value with no enum name makes GetName return null, and
            // ToLowerInvariant then throws.
            var key = "ui.emptyspace.type." + Enum.GetName(typeof(EmptySpaceType), type).ToLowerInvariant();
            return Loc.Get(key);
        }

        public static string GetAreaLocalized(EntityTemplate tmpl) {
            // Only the template's width, size.x, is passed as the area.
            var area = tmpl.placement.size.x;
            return Loc.Area(area);
        }
    }
}
