/*
 * Identifies an installed mod: its folder name for a local mod, its published item id for one from
 * the workshop. Two ids are equal when their text is.
 */
using System;

namespace Game.Services
{
    public struct ModID : IEquatable<ModID>
    {
        public string id;

        public ModID(string id)
        {
            this.id = id;
        }

        public bool Equals(ModID other) { return id == other.id; }
        public override bool Equals(object obj) { return obj is ModID && Equals((ModID)obj); }
        public override int GetHashCode() { return id == null ? 0 : id.GetHashCode(); }
        public override string ToString() { return id; }
    }
}
