/*
 * The description of one mod, kept in its folder as definition.sion: name, description and, once
 * shared, its workshop item id. Where it was found (the local mods folder or the workshop) is set
 * when it loads and decides what the player may do with it.
 */
using System;

namespace Game.Services
{
    public class ModDefinition
    {
        public string name;
        public string description;
        public string workshopid;

        [NonSerialized] public ModID modid;
        /// <summary>True for a mod in the local mods folder, false for one from the workshop.</summary>
        [NonSerialized] public bool local;

        public bool IsLocalOnly { get { return local && string.IsNullOrEmpty(workshopid); } }
        public bool IsLocalShared { get { return local && !string.IsNullOrEmpty(workshopid); } }
        public bool IsWorkshop { get { return !local; } }

        public bool CanBeDeleted { get { return local; } }
        public bool CanBeShared { get { return local; } }

        public override string ToString() { return name + " (" + modid + ")"; }
    }
}
